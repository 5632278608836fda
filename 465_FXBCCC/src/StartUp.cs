/*
 * Runs a report screen: Run loads the command row for Menu_Id and shows the FrmLoc filter dialog
 * modally. CallGridVouchers then executes the first stored procedure named in that row, stores the
 * result as tbDetail in the shared DataSourceReport and shows it in a FormBrowse. Keys on the
 * browse drive everything else. CTRL_L shows the filter dialog again, CTRL_R reruns the query in
 * place from its fields, F5 opens a per-row detail grid through the second procedure, and F7
 * previews the report with computed totals. All of them share the static fields set by Run and the
 * first load, so those must happen first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Data.SqlClient;
using System.Data;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Threading;
using SmReport;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;

namespace FXBCCC
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Shared across loads. It holds the current tbDetail table, which is replaced on every
        /// reload, and it is the data set F7 hands to the report preview.
        /// </summary>
        public static DataSet DataSourceReport =new DataSet();
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        static FrmLoc _frmSearch = null;
        /// <summary>
        /// False while the browse is open. It turns true only after the browse's ShowDialog
        /// returns, which lets the Closing handler added in CTRL_L stop cancelling.
        /// </summary>
        static bool browseClosed;

        /// <summary>
        /// Created only on the first load. Reloads reuse it by swapping its field layout and data
        /// source.
        /// </summary>
        static FormBrowse oBrowse;

        public static DateTime M_NGAY_KY1;
        // The tools list the filter's search grid reads, as 309_FXBCCCTH2's StartUp names it.
        public static string TableList = "v_dmcc0";
        private static DataRow CommandInfo;
        /// <summary>
        /// Stays -1 until CallGridVouchers sets it to 1 or 2. GetTableShow and GetTableDetailShow
        /// return an empty string for any other value.
        /// </summary>
        private static int KindStyleReport = -1;
        private static SqlCommand cmd;
        #region Init Application
        public override void Run()
        {
            Namespace = "FXBCCC";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_NGAY_KY1 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));

                if (CommandInfo == null)
                {
                    ExMessageBox.Show(215, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // When running inside the ZalnoVel host, the code only returns, leaving the
                    // host application running.
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    return;
                }

                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                _frmSearch = new FrmLoc();
                browseClosed = false;
                // Picks the "bar" column when the language is "V" and "bar2" otherwise, with
                // SysFunc.Cat_Dau applied to either.
                _frmSearch.Title = (M_LAN.Equals("V"))? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                // Blocks until the filter dialog closes. Run therefore returns only after the
                // whole browse session ends.
                _frmSearch.ShowDialog();

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }


        /// <summary>
        /// Runs the main query and shows or refreshes the browse. With isFirstLoad true it builds
        /// and shows a new FormBrowse modally. With false it keeps the existing oBrowse and only
        /// replaces its layout and data, so the first call must come before any reload.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad,object nam,object ky,object dau_cuoi, string ma_bp,string group, string filter, bool KindReport, string detail)
        {
            try
            {
                cmd = new SqlCommand();
                // Only the first '|'-separated item of store_proc is used here; F5 uses the
                // second. For "procA|procB" this gives "Exec procA @nam , @ky , …" with seven
                // positional parameters.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @nam , @ky , @dau_cuoi ,@ma_bp, @group, @detail, @advance";
                cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = nam;
                cmd.Parameters.Add("@ky", SqlDbType.Decimal).Value = ky;
                cmd.Parameters.Add("@dau_cuoi", SqlDbType.Decimal).Value = dau_cuoi;
                cmd.Parameters.Add("@ma_bp", SqlDbType.Char).Value = ma_bp;
                cmd.Parameters.Add("@group", SqlDbType.Char).Value = group;
                cmd.Parameters.Add("@detail", SqlDbType.Char).Value = detail;
                cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = filter;

                // True maps to 1 and false to 2. This choice selects the browse1 or browse2 layout
                // column and is also passed to ReportManager in F7.
                KindStyleReport = (KindReport) ? 1 : 2;

                DataTable originalData;
                string tableShow = GetTableShow(KindStyleReport, detail);
                DataSet ds;
                
                
                if (isFirstLoad)
                {
                    ds = SysObj.ExcuteReader(cmd);
                    originalData = ds.Tables[0];
                    // The table is taken out of the reader's DataSet first because a DataTable can
                    // belong to only one DataSet, and adding it to DataSourceReport would
                    // otherwise throw.
                    ds.Tables.Remove(originalData);
                    originalData.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(originalData);

                    oBrowse = new FormBrowse(SysObj, originalData.DefaultView, tableShow);
                    // These handlers read the static state set above, and they need _frmSearch to
                    // stay alive for as long as the browse is open.
                    oBrowse.F5 += oBrowse_F5;
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = (M_LAN.Equals("V")) ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());


                    // Rows whose ftag is "0" get the tagged colour. F5 also ignores these rows,
                    // and F7's totals count only rows with ftag 1.
                    oBrowse.SetRowColorByTag("ftag", "0");
                }
                else
                {
                    // Removes the previous tbDetail first, since DataSet table names must be
                    // unique and adding a second "tbDetail" would throw.
                    if(DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");

                    ds = SysObj.ExcuteReader(cmd);
                    originalData = ds.Tables[0];
                    ds.Tables.Remove(originalData);
                    originalData.TableName = "tbDetail";

                    // The layout and summary fields are rebuilt from tableShow and the new table,
                    // because the shown columns change with detail and report kind.
                    oBrowse.DataGrid.FieldLayouts.Clear();

                    FieldLayout fldlayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, tableShow, originalData);
                    oBrowse.DataGrid.FieldLayouts.Add(fldlayout);

                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, tableShow);
                    oBrowse.DataGrid.DataSource = originalData.DefaultView;

                    DataSourceReport.Tables.Add(originalData);

                    // Old summary definitions are cleared before UpdateSumaryFields so that totals
                    // are not duplicated on every reload.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();

                    oBrowse.SetActiveRecord();
                }

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "FABCTS_1";
                    // Blocks until the user closes the browse. Only then is browseClosed set, so
                    // the filter dialog's Close below is not cancelled.
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();
                }
                    
                
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = System.Windows.Visibility.Visible;

            // The focus call is queued at Background priority so it runs after the dialog has been
            // made visible and laid out.
            _frmSearch.Dispatcher.BeginInvoke(new Action(() =>
            {

                _frmSearch.txtnam.Focus();

            }), DispatcherPriority.Background);

            _frmSearch.Closing += (ss, ee) =>
            {
                // Once the browse has closed, the filter dialog is allowed to close normally.
                if (browseClosed) return;
                // While the browse is open, closing is cancelled and the dialog hidden so it stays
                // alive. CTRL_R and F7 read their criteria from its fields.
                ee.Cancel = true;
                _frmSearch.Visibility = System.Windows.Visibility.Hidden;
            };
        }

        static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // Ignores the key when no record is active or the active record is not a data row,
                // such as a group or summary record.
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
                
                DataRecord activeRecord = oBrowse.ActiveRecord;
                DataRowView activeRowView = activeRecord.DataItem as DataRowView;
                if (activeRowView["ftag"].ToString().Equals("0")) return;

                SqlCommand sql = new SqlCommand();
                // Uses the second '|' item of store_proc. The criteria come from the filter
                // dialog's current fields, so they may differ from those of the last load if the
                // user edited them without reloading.
                sql.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @nam , @ky , @dau_cuoi , @so_the_ts , @advance";
                sql.Parameters.Add("@nam", SqlDbType.Decimal).Value = _frmSearch.txtnam.Text;
                sql.Parameters.Add("@ky", SqlDbType.Decimal).Value = _frmSearch.txtky.Text;
                sql.Parameters.Add("@dau_cuoi", SqlDbType.Decimal).Value = _frmSearch.txtDCK.Text;
                sql.Parameters.Add("@so_the_ts", SqlDbType.VarChar).Value = activeRowView["so_the_ts"].ToString().Trim();
                sql.Parameters.Add("@advance", SqlDbType.NVarChar).Value = _frmSearch.GetFilter();

                DataSet ds = SysObj.ExcuteReader(sql);

                FormBrowse _formDetail = new FormBrowse(
                    SysObj,
                    ds.Tables[0].DefaultView,
                    GetTableDetailShow(KindStyleReport)
                    );
                _formDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                _formDetail.frmBrw.Title = ((M_LAN.Equals("V")) ? "TSCD: " : "Fixed Assets: ") + activeRowView["so_the_ts"].ToString();
                // Totals are added at Background priority so they are attached after the detail
                // grid has built its layout. The number format comes from the M_IP_TIEN option,
                // for example "{0:" + option + "}".
                _formDetail.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    _formDetail.AddTotalSummary(new string[] { "ngia1", "gt_da_kh1", "gt_cl1" }, "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", SummaryCalculator.Sum)));

                _formDetail.frmBrw.LanguageID = "FABCTS_2";

                _formDetail.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool kindreport = true;
            // A template value of "1" selects report kind 2 (false); any other value keeps kind 1.
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1"))
                kindreport = false;

            // Reloads in place with every criterion taken fresh from the hidden filter dialog.
            CallGridVouchers(false, _frmSearch.txtnam.Text, _frmSearch.txtky.Text, _frmSearch.txtDCK.Text, _frmSearch.txtBpTS.Text, _frmSearch.txtKieuBc.Value.ToString(), _frmSearch.GetFilter(), kindreport, _frmSearch.txtdetail.Value.ToString());
        }
        static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rm = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            DataSourceReport.Tables["tbInfo"].Rows.Clear();

            // Sums only rows with ftag = 1. Compute returns DBNull when no row matches, and that
            // case is mapped to 0 before conversion.
            decimal tong_nguyen_gia = Convert.ToDecimal( DataSourceReport.Tables["tbDetail"].Compute("Sum(nguyen_gia)", "ftag = 1") == DBNull.Value ? 0 : DataSourceReport.Tables["tbDetail"].Compute("Sum(nguyen_gia)", "ftag = 1"));
            decimal tong_gt_da_kh = Convert.ToDecimal( DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_da_kh)", "ftag = 1") == DBNull.Value ? 0 : DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_da_kh)", "ftag = 1"));
            decimal tong_gt_cl = Convert.ToDecimal( DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_cl)", "ftag = 1") == DBNull.Value ? 0 : DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_cl)", "ftag = 1"));
            
            // A one-character period is zero-padded: "3" becomes "03", while "12" is kept as is.
            DataSourceReport.Tables["tbInfo"].Rows.Add(_frmSearch.txtnam.Text, 
                (_frmSearch.txtky.Text.Trim().Length == 1) ?  ("0" + _frmSearch.txtky.Text) : _frmSearch.txtky.Text, 
                _frmSearch.txtDCK.Text, 
                tong_nguyen_gia, 
                tong_gt_da_kh, 
                tong_gt_cl
                );
            
            rm.Preview(DataSourceReport);
            // Runs after Preview returns, pairing with the DSCopyWithFilter call on tbDetail
            // above.
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }

        /// <summary>
        /// Builds the main grid's column list. It takes the first '|' item of the language- and
        /// kind-specific browse column, then drops columns according to detail.
        /// </summary>
        public static string GetTableShow(int KindReport, string detail)
        {
            string rs = string.Empty;
            // The language here comes from SysObj's M_LAN option, upper-cased, whereas
            // GetTableDetailShow reads the M_LAN field. Any value other than "V" uses the E
            // columns.
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            rs = CommandInfo["Vbrowse1"].ToString().Split('|')[0];
                            break;
                        case 2:
                            rs = CommandInfo["Vbrowse2"].ToString().Split('|')[0];
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            rs = CommandInfo["Ebrowse1"].ToString().Split('|')[0];
                            break;
                        case 2:
                            rs = CommandInfo["Ebrowse2"].ToString().Split('|')[0];
                            break;
                    }
                    break;
            }

            string[] csvFields = rs.Split(';');

            for (int i = 0; i < csvFields.Length; i++)
            {
                string[] iArr = csvFields[i].Split(':');
                // Detail "2" drops ma_cc; detail "3" also drops ma_bpcc, ten_bpts and ten_bpts2.
                // Any other value keeps all columns.
                switch (detail)
                {
                    case "2":
                        if  (csvFields[i].StartsWith("ma_cc:"))
                        {
                            csvFields[i] = "aaa";
                        }
                        break;
                    case "3":
                        if (csvFields[i].StartsWith("ma_cc:") || csvFields[i].StartsWith("ma_bpcc:") || csvFields[i].StartsWith("ten_bpts:") || csvFields[i].StartsWith("ten_bpts2:"))
                        {
                            csvFields[i] = "aaa";
                        }
                        break;
                }
                
            }

            // Dropped entries are marked "aaa" and then removed from the joined string. For
            // example, "so_the_ts:80;aaa;ten_ts:200" becomes "so_the_ts:80;ten_ts:200".
            return string.Join(";", csvFields).Replace(";aaa", "").Replace("aaa","");
        }

        /// <summary>
        /// Returns the second '|' item of the same browse column GetTableShow uses, which F5 passes
        /// as the detail grid's layout.
        /// </summary>
        public static string GetTableDetailShow(int KindReport)
        {
            string rs = string.Empty;
            switch (M_LAN.ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            rs = CommandInfo["Vbrowse1"].ToString().Split('|')[1];
                            break;
                        case 2:
                            rs = CommandInfo["Vbrowse2"].ToString().Split('|')[1];
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            rs = CommandInfo["Ebrowse1"].ToString().Split('|')[1];
                            break;
                        case 2:
                            rs = CommandInfo["Ebrowse2"].ToString().Split('|')[1];
                            break;
                    }
                    break;
            }
            
            return rs;
        }
    }
}

/*
 * Runs an account summary report. Run reads options and the menu's command row, opens the filter
 * form modally, and ends the process when that form returns. CallReport takes the filter values,
 * executes the configured stored procedure, and keeps its last two result tables as the summary
 * (tbResult) and detail (tbDetail). It shows the summary in a FormBrowse grid whose keys are wired
 * to the static handlers here. All state is static and shared, so the first CallReport
 * (isFirstLoad true) must run before Ctrl+R refreshes, F5 drills down, F11 filters or F7 prints
 * the rows tagged with Space, Ctrl+A or Ctrl+U.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using SmErrorLib;
using LorlaNor.SM.FormBrowse;
using SmReport;
using DataPresenter = Infragistics.Windows.DataPresenter;
using DataPresenterBase = Infragistics.Windows.DataPresenter.DataPresenterBase;

namespace GLTH1T
{
    /// <summary>
    /// Every member is static, so the event handlers, CallReport and Print all work on one browse
    /// window, one SqlCommand and one report DataSet.
    /// </summary>
    public class StartUp : JalroTra.StartupBase
    {
        public static string selected = string.Empty;
        /// <summary>
        /// The filter window opened by Run; F5 and Ctrl+R read its dates, unit code, account and
        /// level controls, so it must stay alive while the browse is open.
        /// </summary>
        static FrmFilter _Form;
        /// <summary>
        /// Created only by the first CallReport; every grid handler below dereferences it without a
        /// null check.
        /// </summary>
        static FormBrowse oBrowse;
        /// <summary>
        /// Holds -1 until CallReport stores mau_bc; Ctrl+R passes it back as the layout and Print
        /// hands it to ReportManager.
        /// </summary>
        public static int KindStyleReport = -1;
        /// <summary>
        /// The menu's command row, which supplies store_proc, the Vbrowse/Ebrowse column lists and
        /// rep_file.
        /// </summary>
        public static DataRow CommandInfo;
        public static string TableList = "v_glso1";
        public static string Title = "";
        /// <summary>
        /// Shared command: its parameters are added once on the first load and only reassigned on
        /// refreshes, so the refresh path depends on the first load having run.
        /// </summary>
        public static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Copies of the procedure's last result table, bound to the grid and read by Print for
        /// tagged rows.
        /// </summary>
        static DataTable tbResult;
        /// <summary>
        /// Copy of the second-to-last result table, which Print groups under the tagged summary
        /// accounts.
        /// </summary>
        static DataTable tbDetail;

        public static string M_IP_TIEN, M_IP_TIEN_NT;
        public static string M_ma_nt0;
        #region Methods/Functions
        public override void Run()
        {
            Namespace = "GLTH1T";
            // System options are read once into static strings before any form opens.
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();

            // The same row is kept in a local for the title lookup and in CommandInfo for later
            // use by CallReport, GetTableShow and Print.
            var dtCommandInfo = CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
            Title = LorlaNor.SysFunc.Cat_Dau(dtCommandInfo["bar"].ToString());
            // For any language other than "V", the title comes from the bar2 column instead of
            // bar.
            if (M_LAN != "V")
                Title = LorlaNor.SysFunc.Cat_Dau(dtCommandInfo["bar2"].ToString());
            if (dtCommandInfo != null)
            {
                _Form = new FrmFilter { Title = Title };
                _Form.ShowDialog();
            }
            // Once the filter dialog returns, the whole process ends with exit code 0.
            Environment.Exit(0);
        }

        /// <summary>
        /// Latest dataset returned by the procedure; the refresh path returns early while it is
        /// null.
        /// </summary>
        static DataSet dstmp = new DataSet();

        public static DataSet dsReport = new DataSet();

        public static string LoaiSc = "0";
        /// <summary>
        /// Tự động gọi report
        /// </summary>
        /// <param name="isFirstLoad">Bắt đầu load</param>
        /// <param name="tk">Tài khoản tổng hợp</param>
        /// <param name="ma_dvcs">Mã đơn vị</param>
        /// <param name="ten_tk">Tên tk</param>
        /// <param name="tu_ngay">Ngày đh</param>
        /// <param name="den_ngay">Ngày ch</param>
        /// <param name="mau_bc">Mẫu báo cáo theo ngày hay theo tháng</param>
        /// <param name="gop_tk">Chọn tk hai lần</param>
        /// <param name="tk_sc">Tài khoản tổng hợp</param>
        /// <param name="bac_tk">Bậc tài khoản</param>
        public static void CallReport(bool isFirstLoad, string tk, string ma_dvcs, string ten_tk, object tu_ngay, object den_ngay, int mau_bc, object gop_tk, string tk_sc, string bac_tk)
        {
            // store_proc may hold several '|'-separated parts, and only the first is used as the
            // procedure name, e.g. "proc_a|x" gives "proc_a".
            var sp = CommandInfo["store_proc"].ToString();
            var sp_name = sp.Split('|')[0];
            // The column list for the grid is chosen by language and mau_bc; only its first '|'
            // segment is used.
            var tableshow = GetTableShow(mau_bc);
            var tbs = tableshow.Split('|')[0];
            KindStyleReport = mau_bc;
            try
            {
                if (isFirstLoad)
                {
                    var tbinfo = new DataTable("tbInfo");
                    tbinfo.Columns.Add("ngay_ct1", typeof(DateTime));
                    tbinfo.Columns.Add("ngay_ct2", typeof(DateTime));
                    // tbInfo holds one row with the date range for the report; the casts require
                    // tu_ngay and den_ngay to be DateTime.
                    tbinfo.Rows.Add((DateTime)tu_ngay, (DateTime)den_ngay);
                    DataSourceReport.Tables.Add(tbinfo);
                    // EXEC @store runs the procedure whose name is in the parameter, and the dates
                    // are sent as yyyyMMdd strings, a form SQL Server reads regardless of language
                    // settings.
                    cmd.CommandText = "EXEC @store @tk, @ngay_ct1, @ngay_ct2, @Ma_dvcs, @Tk_sc, @Bac_tk";
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = sp_name;
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);
                    cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@Tk_sc", SqlDbType.VarChar).Value = tk_sc;
                    cmd.Parameters.Add("@Bac_tk", SqlDbType.VarChar).Value = bac_tk;
                    dstmp = JalroTra.Sql.ExcuteReader(cmd);
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        // The last table is taken as the summary and the one before it as the
                        // detail, which assumes the procedure returns at least two tables; copies
                        // keep them separate from dstmp.
                        tbResult = dstmp.Tables[dstmp.Tables.Count - 1].Copy();
                        tbDetail = dstmp.Tables[dstmp.Tables.Count - 2].Copy();
                        tbResult.TableName = "tbResult";
                        tbDetail.TableName = "tbDetail";
                        // The grid is bound to the table's DefaultView, which is why F11 can
                        // filter it later through RowFilter.
                        oBrowse = new FormBrowse(SysObj, tbResult.DefaultView, tbs);
                        oBrowse.F7 += oBrowse_F7;
                        oBrowse.F5 += oBrowse_F5;
                        oBrowse.F11 += oBrowse_F11;
                        oBrowse.CTRL_R += oBrowse_CTRL_R;
                        oBrowse.CTRL_L += oBrowse_CTRL_L;
                        // Selection keys and commit-on-deactivate are handled on the inner window,
                        // because the grid needs them before its own key processing.
                        oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                        oBrowse.frmBrw.Deactivated += frmBrw_Deactivated;

                        oBrowse.frmBrw.Title = Title;
                    }
                }
                else
                {
                    // A refresh has nothing to rebuild until a first load has produced a dataset.
                    if (dstmp == null) return;
                    // tbInfo is replaced so the printed date range follows the new filter dates.
                    DataSourceReport.Tables.Remove("tbInfo");
                    var tbinfo = new DataTable("tbInfo");
                    tbinfo.Columns.Add("ngay_ct1", typeof(DateTime));
                    tbinfo.Columns.Add("ngay_ct2", typeof(DateTime));
                    tbinfo.Rows.Add((DateTime)tu_ngay, (DateTime)den_ngay);
                    DataSourceReport.Tables.Add(tbinfo);
                    // The previous result tables are dropped by their default names before dstmp
                    // is reassigned to the new result.
                    dstmp.Tables.Remove("Table");
                    dstmp.Tables.Remove("Table1");
                    // Only values change here; the parameters themselves were created on the first
                    // load.
                    cmd.Parameters["@store"].Value = sp_name;
                    cmd.Parameters["@tk"].Value = tk;
                    cmd.Parameters["@ngay_ct1"].Value = string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
                    cmd.Parameters["@ngay_ct2"].Value = string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);
                    cmd.Parameters["@Ma_dvcs"].Value = ma_dvcs;
                    cmd.Parameters["@Tk_sc"].Value = tk_sc;
                    cmd.Parameters["@Bac_tk"].Value = bac_tk;
                    dstmp = JalroTra.Sql.ExcuteReader(cmd);
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        tbResult = dstmp.Tables[dstmp.Tables.Count - 1].Copy();
                        tbDetail = dstmp.Tables[dstmp.Tables.Count - 2].Copy();
                        tbResult.TableName = "tbResult";
                        tbDetail.TableName = "tbDetail";
                        // The field layout is rebuilt from tbResult's current columns, then the
                        // summary definitions are cleared and recomputed for the new data.
                        oBrowse.DataGrid.FieldLayouts.Clear();
                        var fl = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, tbs, tbResult);
                        oBrowse.DataGrid.FieldLayouts.Add(fl);
                        LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, tbs);
                        oBrowse.frmBrw.oBrowse.DataSource = tbResult.DefaultView;
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                        oBrowse.SetActiveRecord();
                    }
                }
                // Only the first load shows the browse; ShowDialog blocks until it closes and then
                // closes the filter form, which lets Run continue to its exit.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "GLTH1T_2";
                    oBrowse.ShowDialog();
                    _Form.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing parameter or result table, is logged here and
                // not rethrown.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// When the browse loses focus, pending edits are committed so tag changes reach tbResult
        /// before another window reads it.
        /// </summary>
        static void frmBrw_Deactivated(object sender, EventArgs e)
        {
            oBrowse.DataGrid.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            if (oBrowse.DataGrid.ActiveCell != null)
            {
                Cell cell = oBrowse.DataGrid.ActiveCell;
                // If the active cell is the tag checkbox, focus moves to the same record's tk
                // cell.
                if (cell.Field.Name == "tag")
                {
                    Record rec = cell.Record;
                    if (rec is DataRecord)
                        oBrowse.DataGrid.ActiveCell = (rec as DataRecord).Cells["tk"];
                }
            }
        }

        /// <summary>
        /// F11 opens a filter dialog and turns the chosen option into a RowFilter on the grid's
        /// DataView; confirming with no option chosen clears the filter.
        /// </summary>
        static void oBrowse_F11(object sender, EventArgs e)
        {
            GLTH1TF10 frm = new GLTH1TF10();
            if (M_LAN != "V")
                frm.Title = "Filter";
            LorlaNor.SysFunc.LoadIcon(frm);
            if (frm.ShowDialog() != true) return;
            string filter = "";
            // The account-type option filters only when its box holds exactly "1", giving
            // "tk_sc=1"; any other text leaves the filter empty.
            if (frm.rdoSc.IsChecked == true && frm.txtSc.Text.Trim() == "1")
            {
                filter = "tk_sc=" + frm.txtSc.Text;
            }
            // A later option overwrites an earlier one; this option matches accounts by prefix,
            // e.g. "11" gives "tk LIKE '11%'".
            if (frm.rdoTk.IsChecked == true)
            {
                filter = "tk LIKE '" + frm.txtTk.Text.Trim() + "%'";
            }
            if (frm.rdoBac.IsChecked == true)
            {
                int bac;
                // A level that is not an integer aborts with the current filter left unchanged.
                if (!int.TryParse(frm.txtBac.Text.Trim(), out bac)) return;
                filter = "bac_tk <=" + bac;
                // E.g. level "2" with detail accounts chosen gives "bac_tk <=2 AND loai_tk = 1".
                if (frm.rdoTkCt.IsChecked == true) filter += " AND loai_tk = 1";
            }
            (oBrowse.DataGrid.DataSource as DataView).RowFilter = filter;

        }

        /// <summary>
        /// Event Preview Keydown
        /// </summary>
        static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A tags every record and Ctrl+U untags all of them.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.A) SelectAll(true);

                if (e.Key == Key.U) SelectAll(false);
            }
            // Space without modifiers toggles the tag on the active record.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Space)
                SelectEntry();

            // A plain F5 also calls the drill-down handler directly.
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None) oBrowse_F5(null, null);
        }

        /// <summary>
        /// Event F5
        /// </summary>
        static void oBrowse_F5(object sender, EventArgs e)
        {
            // Opens the voucher list for the active summary row, using the filter form's current
            // dates and unit code.
            if (oBrowse.ActiveRecord == null) return;
            var rowView = (DataRowView)oBrowse.ActiveRecord.DataItem;
            // Spaces are stripped from the account code before it is passed on.
            var tk = rowView["tk"].ToString().Replace(" ", "");
            var ten_tk2 = rowView["ten_tk2"].ToString();
            var ten_tk = rowView["ten_tk"].ToString();
            var isVisiblePrint = true;
            // When the filter's layout choice is "1", the voucher window is opened with printing
            // hidden.
            if (_Form.cbmau_bc.Value.ToString().Equals("1")) isVisiblePrint = false;
            GLTH1TF5 frm = new GLTH1TF5();
            // The unit code gets a trailing "%" so it acts as a prefix pattern; an empty code
            // becomes "%".
            frm.CallGridVouchers(true, tk, ten_tk, ten_tk2, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.txtMaDVCS.Text.Trim() + "%", isVisiblePrint);
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Ctrl+R reruns the query through the refresh path with the filter form's current
            // values and the last layout in KindStyleReport.
            CallReport(false, _Form.txttk.Text.Trim(), _Form.txtMaDVCS.Text, _Form.tblten_tk.Text.Trim(), _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, KindStyleReport, 0, _Form.txttk_sc.Text, _Form.txtBac_tk.Text);

        }
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Ctrl+L shows the filter form again without blocking and marks later runs as
            // refreshes.
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            _Form.txtngay_ct1.Focus();
            // Closing the filter form is cancelled and the form is hidden, so the same instance
            // and its values stay available to the other handlers.
            _Form.Closing += new CancelEventHandler((ss, ee) =>
                            {
                                ee.Cancel = true;
                                _Form.Visibility = Visibility.Hidden;
                            });
        }
        static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }
        /// <summary>
        /// Builds the print data from the tagged summary rows and their matching detail rows, then
        /// previews the report.
        /// </summary>
        static void Print()
        {
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell.EndEditMode();
            // The active cell and record are committed first, so a tag that was just clicked is
            // counted.
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            DataTable dt = tbResult.Copy();
            // Only the tagged rows are printed; ToTable turns the filtered view into a separate
            // table.
            dt.DefaultView.RowFilter = "tag=1";
            dt = dt.DefaultView.ToTable();
            dt.TableName = "tbPrint";
            var tmp = dt.Select();
            // With no tagged rows, a message is shown and nothing is printed.
            if (tmp.Count() == 0)
            {
                ExMessageBox.Show(2000, SysObj, "Phải đánh dấu để chọn in!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // The report dataset is reset to just tbInfo, so a tbPrint_detail from an earlier
            // print is not added twice.
            DataTable tbInfo = DataSourceReport.Tables["tbInfo"].Copy();
            DataSourceReport.Tables.Clear();
            DataSourceReport.Tables.Add(tbInfo);
            DataTable dttmp = tbDetail.Copy();
            // The Group columns repeat the tagged summary row's values on each detail row, so the
            // report can group details under that account.
            dttmp.Columns.Add("tkGroup", typeof(String));
            dttmp.Columns.Add("ten_tkGroup", typeof(String));
            dttmp.Columns.Add("ten_tkGroup2", typeof(String));
            dttmp.Columns.Add("du_no_dauGroup", typeof(Decimal));
            dttmp.Columns.Add("du_no_dau_ntGroup", typeof(Decimal));
            dttmp.Columns.Add("du_co_dauGroup", typeof(Decimal));
            dttmp.Columns.Add("du_co_dau_ntGroup", typeof(Decimal));
            dttmp.Columns.Add("ps_noGroup", typeof(Decimal));
            dttmp.Columns.Add("ps_coGroup", typeof(Decimal));
            dttmp.Columns.Add("ps_no_ntGroup", typeof(Decimal));
            dttmp.Columns.Add("ps_co_ntGroup", typeof(Decimal));
            dttmp.Columns.Add("du_no_cuoiGroup", typeof(Decimal));
            dttmp.Columns.Add("du_no_cuoi_ntGroup", typeof(Decimal));
            dttmp.Columns.Add("du_co_cuoiGroup", typeof(Decimal));
            dttmp.Columns.Add("du_co_cuoi_ntGroup", typeof(Decimal));
            // dt1 gets the extended schema but no rows; only rows chosen below are added to it.
            DataTable dt1 = dttmp.Clone();
            foreach (DataRow drtmp in dt.Rows)
            {
                // Detail rows match by prefix, e.g. a tagged "111" picks up detail accounts "1111"
                // and "1112".
                var tmpp = dttmp.Select("tk LIKE '" + drtmp["tk"].ToString().Trim() + "%'");
                if(tmpp.Length > 0)
                {
                    foreach (var drtmp1 in tmpp)
                    {
                        drtmp1["tkGroup"] = drtmp["tk"].ToString().Trim();
                        drtmp1["ten_tkGroup"] = drtmp["ten_tk"].ToString().Trim();
                        drtmp1["ten_tkGroup2"] = drtmp["ten_tk2"].ToString().Trim();

                        // Opening balances split by no_co1: with "N" and du_dau 500, the debit
                        // group gets 500 and the credit group DBNull; with "C" it is the reverse.
                        drtmp1["du_no_dauGroup"] = drtmp["no_co1"].ToString().Trim().Equals("N") ? drtmp["du_dau"] : DBNull.Value;
                        drtmp1["du_no_dau_ntGroup"] = drtmp["no_co1"].ToString().Trim().Equals("N") ? drtmp["du_dau_nt"] : DBNull.Value;
                        drtmp1["du_co_dauGroup"] = drtmp["no_co1"].ToString().Trim().Equals("C") ? drtmp["du_dau"] : DBNull.Value;
                        drtmp1["du_co_dau_ntGroup"] = drtmp["no_co1"].ToString().Trim().Equals("C") ? drtmp["du_dau_nt"] : DBNull.Value;

                        drtmp1["ps_noGroup"] = drtmp["ps_no"];
                        drtmp1["ps_coGroup"] = drtmp["ps_co"];
                        drtmp1["ps_no_ntGroup"] = drtmp["ps_no_nt"];
                        drtmp1["ps_co_ntGroup"] = drtmp["ps_co_nt"];

                        // Closing balances are split the same way, using no_co2.
                        drtmp1["du_no_cuoiGroup"] = drtmp["no_co2"].ToString().Trim().Equals("N") ? drtmp["du_cuoi"] : DBNull.Value;
                        drtmp1["du_no_cuoi_ntGroup"] = drtmp["no_co2"].ToString().Trim().Equals("N") ? drtmp["du_cuoi_nt"] : DBNull.Value;
                        drtmp1["du_co_cuoiGroup"] = drtmp["no_co2"].ToString().Trim().Equals("C") ? drtmp["du_cuoi"] : DBNull.Value;
                        drtmp1["du_co_cuoi_ntGroup"] = drtmp["no_co2"].ToString().Trim().Equals("C") ? drtmp["du_cuoi_nt"] : DBNull.Value;
                        // ItemArray copies the row's current values, so a detail row that matches
                        // two tagged prefixes is added once for each group.
                        dt1.Rows.Add(drtmp1.ItemArray);
                    }
                }
                else
                {
                    // A tagged account with no detail rows still gets one row that carries only
                    // its group values.
                    var drInsert = dt1.NewRow();
                        drInsert["tkGroup"] = drtmp["tk"].ToString().Trim();
                        drInsert["ten_tkGroup"] = drtmp["ten_tk"].ToString().Trim();
                        drInsert["ten_tkGroup2"] = drtmp["ten_tk2"].ToString().Trim();

                        drInsert["du_no_dauGroup"] = drtmp["no_co1"].ToString().Trim().Equals("N") ? drtmp["du_dau"] : DBNull.Value;
                        drInsert["du_no_dau_ntGroup"] = drtmp["no_co1"].ToString().Trim().Equals("N") ? drtmp["du_dau_nt"] : DBNull.Value;
                        drInsert["du_co_dauGroup"] = drtmp["no_co1"].ToString().Trim().Equals("C") ? drtmp["du_dau"] : DBNull.Value;
                        drInsert["du_co_dau_ntGroup"] = drtmp["no_co1"].ToString().Trim().Equals("C") ? drtmp["du_dau_nt"] : DBNull.Value;

                        drInsert["ps_noGroup"] = drtmp["ps_no"];
                        drInsert["ps_coGroup"] = drtmp["ps_co"];
                        drInsert["ps_no_ntGroup"] = drtmp["ps_no_nt"];
                        drInsert["ps_co_ntGroup"] = drtmp["ps_co_nt"];

                        drInsert["du_no_cuoiGroup"] = drtmp["no_co2"].ToString().Trim().Equals("N") ? drtmp["du_cuoi"] : DBNull.Value;
                        drInsert["du_no_cuoi_ntGroup"] = drtmp["no_co2"].ToString().Trim().Equals("N") ? drtmp["du_cuoi_nt"] : DBNull.Value;
                        drInsert["du_co_cuoiGroup"] = drtmp["no_co2"].ToString().Trim().Equals("C") ? drtmp["du_cuoi"] : DBNull.Value;
                        drInsert["du_co_cuoi_ntGroup"] = drtmp["no_co2"].ToString().Trim().Equals("C") ? drtmp["du_cuoi_nt"] : DBNull.Value;
                        dt1.Rows.Add(drInsert);
                }
            }
            dt1.TableName = "tbPrint_detail";
            DataSourceReport.Tables.Add(dt1);
            
            // rep_file names the report layout, and KindStyleReport selects the daily or monthly
            // form.
            ReportManager _Report = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(),
                                                                            KindStyleReport);
            _Report.Preview(DataSourceReport);
            // All tags are cleared after the preview.
            SelectAll(false);
        }
        /// <summary>
        /// Toggles the tag on the active data record, with a null or DBNull tag set to false and a
        /// boolean inverted.
        /// </summary>
        static void SelectEntry()
        {
            DataRecord rec = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (rec == null || rec.RecordType != RecordType.DataRecord) return;
            Cell cell = rec.Cells["tag"];
            if (cell.Value == null || cell.Value is DBNull) cell.Value = false;
            else cell.Value = (bool)cell.Value ? false : true;
        }
        /// <summary>
        /// Sets tag on each top-level data record and commits each one so the change reaches the
        /// bound table.
        /// </summary>
        static void SelectAll(bool tag)
        {
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                DataRecord rec = oBrowse.DataGrid.Records[i] as DataRecord;
                if (rec != null)
                {
                    rec.Cells["tag"].Value = tag;
                    rec.Cells["tag"].EndEditMode();
                    rec.Update();
                }
            }
        }
        //Table show to browse
        static string GetTableShow(int mau_bc)
        {
            // Vbrowse columns are used for language "V" and Ebrowse otherwise; layouts 0 and 1 map
            // to suffixes 1 and 2, and any other value returns an empty string.
            string temp = string.Empty;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            temp = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            temp = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            temp = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            temp = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return temp;
        }
        /// <summary>
        /// Returns 0 for null or for text that decimal.TryParse rejects, since TryParse sets ret to
        /// 0 when it fails.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal ret = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out ret);
            return ret;
        }
        /// <summary>
        /// Null or DBNull gives 0; any other value goes through Convert.ToDecimal, which throws on
        /// non-numeric text.
        /// </summary>
        public static decimal ToDec(object value)
        {
            if (value == null || value == DBNull.Value) return 0;
            else return Convert.ToDecimal(value);
        }
        #region Get DVCS Count From DB
        /// <summary>
        /// Counts the non-null ma_dvcs values in dmdvcs using its own command, not the shared one.
        /// </summary>
        public static int GetCountDVCS()
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "Select count(ma_dvcs) From dmdvcs";
            var cnt = int.Parse(SysObj.ExcuteScalar(cmd).ToString());
            return cnt;
        }
        #endregion Get DVCS Count From DB
        /// <summary>
        /// Dataset handed to ReportManager: tbInfo from CallReport plus tbPrint_detail from Print.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Writes a debug line for each field name that is not a column of data; null or empty
        /// input does nothing.
        /// </summary>
        public static void Verify(System.Data.DataTable data, string fieldList)
        {
            if (data == null || data.Columns.Count == 0)
                return;
            if (fieldList == null || fieldList.Length == 0)
                return;

            bool found;
            DataColumnCollection cols = data.Columns;
            // Entries are ';'-separated "name:rest" pairs, and only the part before ':' is
            // checked, e.g. "tk:a;xyz:b" reports "xyz" if there is no xyz column.
            String[] columns = fieldList.Split(";".ToCharArray());
            foreach (String column in columns)
            {
                String[] pair = column.Split(":".ToCharArray());
                found = false;
                for (int i = 0; i < cols.Count; ++i)
                {
                    if (cols[i].ColumnName == pair[0])
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    Debug.WriteLine(String.Format("Column {0} is invalid.", pair[0]));
            }
        }
        #endregion
    }
}

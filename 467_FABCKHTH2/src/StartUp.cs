/*
 * Runs a fixed-asset depreciation summary: Run loads the command configuration, defines the tbInfo
 * header columns and opens the filter form FrmLoc modally. CallGridVouchers executes the first
 * stored procedure named in the command's store_proc value and shows the rows in a FormBrowse
 * grid; later calls with isFirstLoad false reuse that grid and rebuild its layout. The grid's key
 * events come back to this class: F5 opens a per-asset detail from the second procedure, F7
 * previews the printed report, CTRL_R reruns the query with the filter form's current values and
 * CTRL_L shows the hidden filter form again. All state lives in static fields, so Run must set
 * CommandInfo and _frmSearch before any other method runs.
 */
using System;
using System.Windows;
using JalroTra;
using LorlaNor;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using Infragistics.Windows.DataPresenter;
using System.Linq;
using SmReport;
using LorlaNor.SM.FormBrowse;
using Infragistics.Windows.Editors;

namespace FABCKHTH2
{
    internal class StartUp : StartupBase
    {
        static public DateTime M_ngay_ct0, M_NGAY_KY1;
        static public string M_ma_nt0;
        static FrmLoc _frmSearch;
        /// <summary>
        /// False while the grid is open; set true only after the grid's ShowDialog returns, which
        /// lets the Closing handler added in oBrowse_CTRL_L allow the filter form to close.
        /// </summary>
        static bool browseClosed;
        static FormBrowse oBrowse;
        /// <summary>
        /// Replaced on every CallGridVouchers call with a copy of tbInfo plus the new tbDetail;
        /// oBrowse_F7 fills its tbInfo row and hands it to the report.
        /// </summary>
        static public DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Stays -1 until the first query, then 1 or 2; it picks the browse column pair and is
        /// passed to ReportManager, and with -1 GetTableShow returns an empty string.
        /// </summary>
        static int KindStyleReport = -1;
        static public DataTable tbInfo = new DataTable("tbInfo");
        /// <summary>
        /// Sent unchanged as stored procedure parameters; nhom also decides which lookup list the
        /// grid's "ma" column is linked to.
        /// </summary>
        static public string nhom = "1", thoi_kh_ck = "1", het_kh_ck = "1", ma_bpts = "", tk_cp = "";
        /// <summary>
        /// CommandInfo0 keeps the row for this menu's own Menu_Id even when menu_copy redirects
        /// CommandInfo to another menu's row.
        /// </summary>
        static DataRow CommandInfo, CommandInfo0;
        static public string[] Parameter = null;
        static SqlCommand cmd;

        public override void Run()
        {
            StartupBase.Namespace = "FABCKHTH2";
            try
            {
                // If menu_copy is set, CommandInfo is fetched again for that menu, so a missing
                // copy target also leads to the null check below.
                CommandInfo = CommandInfo0 = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                string menu_copy = CommandInfo != null ? CommandInfo["menu_copy"].ToString().Trim() : "";
                if (menu_copy != "") CommandInfo = SysFunc.GetCommandInfo(SysObj, menu_copy);

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_NGAY_KY1 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));

                if (CommandInfo == null)
                {
                    ExMessageBox.Show(80, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // The host process ZalnoVel is left running; only a standalone run shuts the
                    // application down.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }
                // Reads the same system variable as M_NGAY_KY1, but by direct cast, so it throws
                // unless the value is a DateTime.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                // A value such as "a;b" becomes { "a", "b" }.
                Parameter = CommandInfo["parameter"].ToString().Trim().Split(';');

                // Columns only; rows are added later to the copy inside DataSourceReport, never to
                // tbInfo itself, so each copy starts empty.
                tbInfo.Columns.Add("Nam");
                tbInfo.Columns.Add("Ky1");
                tbInfo.Columns.Add("Ky2");
                tbInfo.Columns.Add("t_nguyen_gia", typeof(decimal));
                tbInfo.Columns.Add("t_gt_kh_ky", typeof(decimal));
                tbInfo.Columns.Add("t_gt_da_kh", typeof(decimal));
                tbInfo.Columns.Add("t_gt_da_kh1", typeof(decimal));
                tbInfo.Columns.Add("t_gt_cl", typeof(decimal));

                _frmSearch = new FrmLoc();
                browseClosed = false;
                // Language "V" uses the bar title and any other language uses bar2.
                _frmSearch.Title = M_LAN.ToString().Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                // Blocks until the filter form is closed; CallGridVouchers closes it after the
                // grid's own dialog returns.
                _frmSearch.ShowDialog();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// With isFirstLoad true it creates the grid and blocks in its ShowDialog; with false it
        /// re-queries into the existing oBrowse, which therefore must already exist. KindReport
        /// true selects layout 1, false selects layout 2.
        /// </summary>
        static public void CallGridVouchers(bool isFirstLoad, object nam, object ky1, object ky2, string filter, bool KindReport)
        {
            try
            {
                cmd = new SqlCommand();
                // store_proc holds procedure names separated by '|': index 0 feeds this grid and
                // index 1 the F5 detail, as in "procA|procB".
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @nam , @ky1 , @ky2 , @ma_bpts, @tk_cp , @Nhom, @Thoi_kh_ck,@Het_kh_ck,@advance";
                // The period arguments are objects; from oBrowse_CTRL_R they are text-box strings,
                // converted to int when the command runs, and non-numeric text ends in the catch
                // below.
                cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
                cmd.Parameters.Add("@ky1", SqlDbType.Int).Value = ky1;
                cmd.Parameters.Add("@ky2", SqlDbType.Int).Value = ky2;
                cmd.Parameters.Add("@ma_bpts", SqlDbType.VarChar).Value = ma_bpts;
                cmd.Parameters.Add("@tk_cp", SqlDbType.VarChar).Value = tk_cp;
                cmd.Parameters.Add("@Nhom", SqlDbType.VarChar).Value = nhom;
                cmd.Parameters.Add("@Thoi_kh_ck", SqlDbType.VarChar).Value = thoi_kh_ck;
                cmd.Parameters.Add("@Het_kh_ck", SqlDbType.VarChar).Value = het_kh_ck;
                cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = filter;
                
                KindStyleReport = KindReport ? 1 : 2;
                DataTable tbDetail;
                string TableShow = GetTableShow(KindStyleReport);
                // Links the "ma" column to a lookup list chosen by nhom: for "2", "ma:100:h"
                // becomes "ma:dm=dmbpts:100:h"; any other nhom leaves the layout text unchanged.
                switch(nhom){
                    case "1": TableShow = TableShow.Replace("ma:100:h","ma:dm=dmplts:100:h");break;
                    case "2": TableShow = TableShow.Replace("ma:100:h","ma:dm=dmbpts:100:h");break;
                    case "3": TableShow = TableShow.Replace("ma:100:h","ma:dm=dmnhomts:100:h");break;
                    case "4": TableShow = TableShow.Replace("ma:100:h","ma:dm=dmtk:100:h");break;
                }

               
                // A fresh DataSet each call keeps the previous tbDetail from clashing with the new
                // table of the same name.
                DataSourceReport = new DataSet();
                DataSourceReport.Tables.Add(tbInfo.Copy());

                DataSet dsTemp;
                if (isFirstLoad)
                {
                    dsTemp = SysObj.ExcuteReader(cmd);
                    tbDetail = dsTemp.Tables[0];
                    // A DataTable can belong to only one DataSet, so it is removed from the
                    // reader's result before being added to DataSourceReport.
                    dsTemp.Tables.Remove(tbDetail);
                    tbDetail.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(tbDetail);

                    oBrowse = new FormBrowse(SysObj, tbDetail.DefaultView, TableShow);
                    oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = M_LAN.ToString().Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                }
                else
                {
                    dsTemp = SysObj.ExcuteReader(cmd);
                    tbDetail = dsTemp.Tables[0];
                    dsTemp.Tables.Remove(tbDetail);
                    tbDetail.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(tbDetail);

                    // The layout is rebuilt because a new KindReport or nhom can change the column
                    // list.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout oFl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, TableShow, tbDetail);
                    oBrowse.DataGrid.FieldLayouts.Add(oFl);

                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, TableShow);

                    oBrowse.DataGrid.DataSource = tbDetail.DefaultView;

                    // Existing summary definitions are dropped before UpdateSumaryFields builds
                    // them again.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();

                    oBrowse.SetActiveRecord();
                }

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "FABCKHTH2_1";
                    oBrowse.ShowDialog();
                    // Setting this before Close lets the Closing handler stop cancelling, so the
                    // filter form really closes.
                    browseClosed = true;
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Marks the filter form as being reopened from the grid rather than used for the first
            // query.
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            // Focus is deferred at Background priority so it runs after the form has been made
            // visible.
            _frmSearch.Dispatcher.BeginInvoke(new Action(() => { _frmSearch.txtnam.Focus(); }), DispatcherPriority.Background);
            // While the grid is open, closing the filter form is cancelled and the form is only
            // hidden, so the same instance stays available to the grid's handlers.
            _frmSearch.Closing += ((ss, ee) => { if (browseClosed) return; ee.Cancel = true; _frmSearch.Visibility = Visibility.Hidden; });
        }

        static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // Only data rows open a detail; summary or group rows, or no selection, do
                // nothing.
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
                DataRecord drow = oBrowse.ActiveRecord;

                DataRowView row = drow.DataItem as DataRowView;
                // Rows whose ftag is "0" have no detail to open.
                if (row["ftag"].ToString().Equals("0")) return;

                SqlCommand cmd_value = new SqlCommand();
                // Uses the second '|' part of store_proc; the period values come from the filter
                // form's current text, which may differ from the values that produced the grid.
                cmd_value.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @nam , @ky1 , @ky2 , @so_the_ts , @advance";
                cmd_value.Parameters.Add("@nam", SqlDbType.Int).Value = _frmSearch.txtnam.Text;
                cmd_value.Parameters.Add("@ky1", SqlDbType.Int).Value = _frmSearch.txtky1.Text;
                cmd_value.Parameters.Add("@ky2", SqlDbType.Int).Value = _frmSearch.txtky2.Text;
                cmd_value.Parameters.Add("@so_the_ts", SqlDbType.Char).Value = row["so_the_ts"].ToString();
                cmd_value.Parameters.Add("@advance", SqlDbType.NVarChar).Value = _frmSearch.GetFilter();

                // The detail layout is the part after '|' in the same browse setting used for the
                // grid.
                FormBrowse _formDetail = new FormBrowse(SysObj, SysObj.ExcuteReader(cmd_value).Tables[0].DefaultView, GetTableDetailShow(KindStyleReport));
                _formDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                _formDetail.frmBrw.Title = (M_LAN.ToString().Equals("V") ? "TSCD: " : "fixed assets : ") + row["so_the_ts"].ToString();
                // The total summary is added at Background priority so it runs once the detail
                // grid has been set up; the number format comes from option M_IP_TIEN.
                _formDetail.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    _formDetail.AddTotalSummary(new string[] { "nguyen_gia1", "gt_kh_ky", "gt_da_kh1", "gt_cl1" },
                       "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", SummaryCalculator.Sum);
                }));

                _formDetail.frmBrw.LanguageID = "FABCKHTH2_2";
                _formDetail.ShowDialog();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool KindReport = true;
            // A report-template value of "1" selects layout 2; any other value keeps layout 1.
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1")) KindReport = false;
            CallGridVouchers(false,
                _frmSearch.txtnam.Text,
                _frmSearch.txtky1.Text,
                _frmSearch.txtky2.Text,
                _frmSearch.GetFilter(),
                KindReport);
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rpManager = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            // Copies only the rows the grid currently shows into tbDetail, so the report matches
            // the filtered view; ResetFilter at the end undoes this.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");

            decimal sum_nguyen_gia = 0, sum_gt_da_kh = 0, sum_gt_da_kh1 = 0, sum_gt_cl = 0, tong_trich_kh = 0;
            // With no rows every total stays 0 instead of calling Compute on an empty table.
            if (DataSourceReport.Tables["tbDetail"].Rows.Count > 0)
            {
                sum_nguyen_gia = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(nguyen_gia)", ""));
                sum_gt_da_kh = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_da_kh)", ""));
                sum_gt_da_kh1 = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_da_kh1)", ""));
                sum_gt_cl = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_cl)", ""));
                tong_trich_kh = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_kh_ky)", ""));
            }

            DataSourceReport.Tables["tbInfo"].Rows.Clear();
            // One header row whose values follow tbInfo's column order, so tong_trich_kh fills
            // t_gt_kh_ky; one-digit periods get a leading zero, for example "3" becomes "03" while
            // "12" stays unchanged.
            DataSourceReport.Tables["tbInfo"].Rows.Add(new object[] { _frmSearch.txtnam.Text.Trim(),
                                                                       _frmSearch.txtky1.Text.Trim().Length == 1 ? "0"+_frmSearch.txtky1.Text : _frmSearch.txtky1.Text, 
                                                                       _frmSearch.txtky2.Text.Trim().Length == 1 ? "0"+_frmSearch.txtky2.Text : _frmSearch.txtky2.Text, 
                                                                       sum_nguyen_gia,
                                                                       tong_trich_kh,
                                                                       sum_gt_da_kh, 
                                                                       sum_gt_da_kh1,
                                                                       sum_gt_cl});
            rpManager.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");

        }

        /// <summary>
        /// Language "V" reads the Vbrowse settings, any other language the Ebrowse ones; the part
        /// before the first '|' is the main grid layout. A KindReport other than 1 or 2 returns an
        /// empty string.
        /// </summary>
        static public string GetTableShow(int KindReport)
        {
            string TableShow = string.Empty;
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1: TableShow = CommandInfo["Vbrowse1"].ToString().Split('|')[0]; break;
                        case 2: TableShow = CommandInfo["Vbrowse2"].ToString().Split('|')[0]; break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1: TableShow = CommandInfo["Ebrowse1"].ToString().Split('|')[0]; break;
                        case 2: TableShow = CommandInfo["Ebrowse2"].ToString().Split('|')[0]; break;
                    }
                    break;
            }
            return TableShow;
        }

        /// <summary>
        /// Same lookup as GetTableShow but takes the part after '|' and reads the language from
        /// M_LAN instead of the option.
        /// </summary>
        static public string GetTableDetailShow(int KindReport)
        {
            string TableShow = string.Empty;
            switch (M_LAN.ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1: TableShow = CommandInfo["Vbrowse1"].ToString().Split('|')[1]; break;
                        case 2: TableShow = CommandInfo["Vbrowse2"].ToString().Split('|')[1]; break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1: TableShow = CommandInfo["Ebrowse1"].ToString().Split('|')[1]; break;
                        case 2: TableShow = CommandInfo["Ebrowse2"].ToString().Split('|')[1]; break;
                    }
                    break;
            }
            return TableShow;
        }
    }
}

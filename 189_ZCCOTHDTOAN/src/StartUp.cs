/*
 * Drives the report. Run loads the command row for Menu_Id, reads the currency and period options,
 * and shows the filter dialog modally. Confirming that dialog calls CallGridVouchers, which runs
 * the first stored procedure named in store_proc and shows the rows in a browse window, or on
 * later calls rebuilds that window's grid in place. Keys in the browse window route back here:
 * Ctrl+R reruns the query, Ctrl+L shows the hidden filter dialog, F5 opens a detail browse from
 * the second procedure, and F7 prints. All state lives in static fields, so these handlers share
 * the filter dialog, browse window, datasets and report kind.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using SmErrorLib;

using JalroTra;
using System.Windows.Media; // for VisualTreeHelper class
using System.Data;
using Microsoft.Win32;
using System.Diagnostics;
using System.Linq;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System.Data.SqlClient;
using SmReport;

namespace ZCCOTHDTOAN
{
    /// <summary>
    /// This class provide Startup and basic function.
    /// </summary>
    class StartUp : StartupBase
    {
        public static DateTime M_ngay_ct0; // Ngay ke thua
        public static string M_ma_nt0;

        public static DataSet dsReport = new DataSet();
        public static DataTable tbDetail = new DataTable();
        /// <summary>
        /// Holds one row with the ngay_ct2 end date, filled by the filter dialog and sent as the
        /// first table of the printed report.
        /// </summary>
        public static DataTable tbInfo = new DataTable("tbInfo");

        /// <summary>
        /// The single filter dialog; it is hidden and shown again rather than recreated, and the
        /// key handlers read its controls directly.
        /// </summary>
        private static FrmLoc _frmSearch;
        /// <summary>
        /// Becomes true only after the browse window closes, which lets the filter dialog's Closing
        /// handler stop cancelling.
        /// </summary>
        private static bool browseClosed;
        private static FormBrowse oBrowse;
        /// <summary>
        /// Set to 1 for the first report layout and 2 for the second; it chooses the
        /// Vbrowse/Ebrowse column and the report template kind, and stays -1 until the first query.
        /// </summary>
        private static int KindStyleReport = -1;
        //Tham số
        public static string parameter = "";
        public static DataRow CommandInfo;
        private static SqlCommand cmd;

        /// <summary>
        /// -1 means no sort is chosen, while 0 and 1 select dsReport tables 2 and 3 in
        /// btXapXep_Click.
        /// </summary>
        public static int sapxep;
        public override void Run()
        {
            Namespace = "ZCCOTHDTOAN";
            try
            {
                // CommandInfo supplies store_proc, rep_file, bar/bar2 and the browse layout
                // columns used by every handler below.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(145, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Inside ZalnoVel the host keeps running, so only a standalone process shuts
                    // the application down.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }
                parameter = CommandInfo["parameter"].ToString();

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                _frmSearch = new FrmLoc();
                browseClosed = false;
                _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // ShowDialog blocks until the filter dialog really closes, which happens only
                // after the browse window ends inside CallGridVouchers.
                _frmSearch.ShowDialog();
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
            catch
            (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        public static void CallGridVouchers(bool isFirstLoad,object EndDate, string ma_vv, string ma_dvcs, bool KindReport, string filter)
        {
            try
            {
                // A fresh query starts with no sort choice.
                sapxep = -1;
                KindStyleReport = KindReport ? 1 : 2; // 1 = Phan tich phat sinh, 2 = Phan tich so du
                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @DenNgay, @Ma_vv, @Ma_dvcs, @filter";
                    cmd.Parameters.Add("@DenNgay", SqlDbType.VarChar).Value =(string.IsNullOrEmpty(EndDate.ToString()))? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Ma_vv", SqlDbType.NVarChar).Value = ma_vv.Trim();
                    cmd.Parameters.Add("@Ma_dvcs", SqlDbType.NVarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@filter", SqlDbType.NVarChar).Value = _frmSearch.GetFilter();

                    dsReport = SysObj.ExcuteReader(cmd);// goi store len lay du lieu
                    dsReport.Tables[0].TableName = "tbDetail";
                    // The grid binds to a copy, so dsReport keeps the procedure's tables, which
                    // btXapXep_Click later copies from.
                    tbDetail = dsReport.Tables[0].Copy();
                    tbDetail.TableName = "tbDetail";
                    // The browse layout is the first '|' part of the layout column for the current
                    // language and report kind.
                    oBrowse = new FormBrowse(SysObj, tbDetail.DefaultView, GetTableShow(KindStyleReport, false)); // hien du lieu len grid
                    oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);

                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    // Ctrl+L is wired through the Ctrl+R delegate type, since both handlers share
                    // that signature.
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.SetRowColorByTag("tag", "0");
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                }
                else
                {
                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @DenNgay, @Ma_vv, @Ma_dvcs, @filter";
                    cmd.Parameters.Add("@DenNgay", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(EndDate.ToString())) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Ma_vv", SqlDbType.NVarChar).Value = ma_vv.Trim();
                    cmd.Parameters.Add("@Ma_dvcs", SqlDbType.NVarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@filter", SqlDbType.NVarChar).Value = filter;

                    dsReport.Tables.Clear();
                    dsReport = SysObj.ExcuteReader(cmd);// goi store len lay du lieu
                    dsReport.Tables[0].TableName = "tbDetail";
                    tbDetail = dsReport.Tables[0].Copy();
                    string table = GetTableShow(KindStyleReport, false);
                    tbDetail.TableName = "tbDetail";
                    // On refresh the existing window is reused: the field layout and sum fields
                    // are rebuilt from the layout for the current report kind, since KindReport
                    // may have changed between calls, and then the new copy is bound.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    Infragistics.Windows.DataPresenter.FieldLayout f = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, table, tbDetail);
                    oBrowse.DataGrid.FieldLayouts.Add(f);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, table);
                    oBrowse.DataGrid.DataSource = tbDetail.DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "ZCCOTHDTOAN_1";
                    // ShowDialog blocks until the user closes the browse window; only then is
                    // browseClosed set, so that the filter dialog's Close goes through and Run can
                    // return.
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();
                }
            }
            catch
            (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Reopens the filter dialog for a new query; setting isFirstLoad to false makes its OK
        /// refresh the open browse window instead of building another one.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;// show form loc
            _frmSearch.txtNgay_ct2.Focus();

            // While the browse window is open, closing the filter form only hides it, so Ctrl+L can
            // show it again. The Close after the browse window ends does close it.
            _frmSearch.Closing += new System.ComponentModel.CancelEventHandler((ss, ee) => { 
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden; 
            });
        }

        /// <summary>
        /// Asks for a sort choice and rebinds the grid to dsReport table 2 for choice 0 or table 3
        /// for choice 1; with -1 the current tbDetail is rebound unchanged. The last result must
        /// contain those tables for choices 0 and 1.
        /// </summary>
        static void btXapXep_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SapXepFrm sapxepFrm = new SapXepFrm();
            sapxepFrm.ShowDialog();

            if (sapxep == 0)
                tbDetail = dsReport.Tables[2].Copy();
            if (sapxep == 1)
                tbDetail = dsReport.Tables[3].Copy();


            tbDetail.TableName = "tbDetail";
            oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
            oBrowse.SetRowColorByTag("bac_vv", "1");
            oBrowse.frmBrw.oBrowse.FieldLayouts.Add(SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, GetTableShow(KindStyleReport, false), tbDetail));
            oBrowse.frmBrw.oBrowse.DataSource = tbDetail.DefaultView;
            oBrowse.RemoveSetRowColor();
            oBrowse.UpdateSumaryFields();
        }


        /// <summary>
        /// Opens a detail browse for the active project row, using the second '|' part of
        /// store_proc and the detail layout.
        /// </summary>
        static void oBrowse_F5(object sender, EventArgs e)//Chi tiet phat sinh
        {
            if (oBrowse.ActiveRecord == null) return;
            // Records that are not data records, such as summary rows, are skipped, so Cells is
            // read only from data rows.
            if (oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return; 

            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @DenNgay, @Ma_vv, @Ma_dvcs";
            // The date and unit code are read from the filter dialog's controls as they are now,
            // not from the values passed to the open query.
            cmd.Parameters.Add("@DenNgay", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(_frmSearch.txtNgay_ct2.Value.ToString())) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)_frmSearch.txtNgay_ct2.Value);
            cmd.Parameters.Add("@Ma_vv", SqlDbType.NVarChar).Value = oBrowse.ActiveRecord.Cells["ma_vv"].Value.ToString().Trim();
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.NVarChar).Value = _frmSearch.txtMaDVCS.Text.Trim();

            FormBrowse g = new FormBrowse(SysObj, SysObj.ExcuteReader(cmd).Tables[0].DefaultView, GetTableShow(KindStyleReport, true));
            g.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
            g.SetRowColorByTag("ftags", "1");
            g.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);

            string ttxx = SysFunc.Cat_Dau("Chi tiet phat sinh cua " + oBrowse.ActiveRecord.Cells["ma_vv"].Value.ToString().Trim() + " - " + oBrowse.ActiveRecord.Cells["ten_vv"].Value.ToString().Trim());
            string ten = "Tổng cộng:";
            // Only English switches to ten_vv2 and the English title; every other language uses
            // ten_vv.
            if (StartupBase.M_LAN.Equals("E"))
            {
                ttxx = SysFunc.Cat_Dau("Details arise of " + oBrowse.ActiveRecord.Cells["ma_vv"].Value.ToString().Trim() + " - " + oBrowse.ActiveRecord.Cells["ten_vv2"].Value.ToString().Trim());
                ten = "Total:"; 
            }
            g.frmBrw.Title = ( ttxx);
            g.frmBrw.LanguageID = "ZCCOTHDTOAN_2";
            g.ShowDialog();
        }

        /// <summary>
        /// Closes whichever detail browse raised Esc; the sender is cast to FormBrowse to reach its
        /// window.
        /// </summary>
        static void oBrowse_Esc(object sender, EventArgs e)
        {
            FormBrowse b = sender as FormBrowse;
            b.frmBrw.Close();
        }

        /// <summary>
        /// Reruns the query with the dialog's current values without showing the dialog, refreshing
        /// the open browse window.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool KindReport = true;
            //Kiem tra neu la mau 2 thi cho mau_bc = false
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1"))
                KindReport = false;
            CallGridVouchers(false, _frmSearch.txtNgay_ct2.Value, _frmSearch.txtMaDuAn.Text.Trim(), _frmSearch.txtMaDVCS.Text.Trim(), KindReport,_frmSearch.GetFilter());
        }

        /// <summary>
        /// Builds the print dataset from copies of tbInfo and tbDetail, with the grid passed to
        /// DSCopyWithFilter for the tbDetail table, plus a tbSum table; ResetFilter runs on that
        /// table after the preview.
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
            //report
            DataSet ds = new DataSet();
            ds.Tables.Add(tbInfo.Copy());
            ds.Tables.Add(tbDetail.Copy());

            //tinh tong cho view
            DataTable tbSum = tbDetail.Clone();
            ReportManager rptManager = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref ds, "tbDetail");

            // tbSum totals five amount columns over rows whose tag is "1": two such rows with thue
            // 10 and 5 give thue 15. With no such rows, tbSum stays empty.
            var query = from x in tbDetail.Rows.Cast<DataRow>()
                        where (x["tag"].ToString().Trim() == "1")
                        select x;
            if (query.Any())
            {
                tbSum.Rows.Add(tbSum.NewRow());
                foreach (DataRow r in query)
                {
                    // ToDec turns the DBNull of the new empty row into 0, so the first addition
                    // starts from zero.
                    tbSum.Rows[0]["sl_td3"] = ToDec(tbSum.Rows[0]["sl_td3"]) + ToDec(r["sl_td3"]);
                    tbSum.Rows[0]["thue"] = ToDec(tbSum.Rows[0]["thue"]) + ToDec(r["thue"]);
                    tbSum.Rows[0]["ps_tt"] = ToDec(tbSum.Rows[0]["ps_tt"]) + ToDec(r["ps_tt"]);
                    tbSum.Rows[0]["ps_cl"] = ToDec(tbSum.Rows[0]["ps_cl"]) + ToDec(r["ps_cl"]);
                    tbSum.Rows[0]["tien_dt"] = ToDec(tbSum.Rows[0]["tien_dt"]) + ToDec(r["tien_dt"]);
                }
            }
            tbSum.TableName = "tbSum";
            ds.Tables.Add(tbSum);
            rptManager.Preview(ds);
            SysFunc.ResetFilter(ref ds, "tbDetail");
        }


        /// <summary>
        /// Picks the layout name from CommandInfo, using Vbrowse1/2 for Vietnamese and Ebrowse1/2
        /// otherwise, by mau_bc; part 0 serves the main grid and part 1 the detail grid. For
        /// example, Vbrowse1 = "main|det" with detail set to true returns "det". Only the values 1
        /// and 2 of mau_bc are handled.
        /// </summary>
        static string GetTableShow(int mau_bc, bool detail)
        {
            string TableReturn = string.Empty;
            string[] XmlArray = null;
            switch (M_LAN)
            {
                case "V":
                    if (mau_bc == 1) XmlArray = CommandInfo["Vbrowse1"].ToString().Split('|');
                    if (mau_bc == 2) XmlArray = CommandInfo["Vbrowse2"].ToString().Split('|');
                    break;
                default:
                    if (mau_bc == 1) XmlArray = CommandInfo["Ebrowse1"].ToString().Split('|');
                    if (mau_bc == 2) XmlArray = CommandInfo["Ebrowse2"].ToString().Split('|');
                    break;
            }
            if (!detail)
            {
                TableReturn = XmlArray[0];
            }
            else
            {
                TableReturn = XmlArray[1];
            }

            return TableReturn;
        }


        /// <summary>
        /// Null and DBNull count as 0; any other value goes through Convert.ToDecimal, which throws
        /// on a non-numeric string.
        /// </summary>
        static decimal ToDec(object value)
        {
            if (value == null || value == DBNull.Value) return new decimal(0);
            return Convert.ToDecimal(value);
        }

    }
}

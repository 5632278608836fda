/*
 * Drives a two-level report. Run looks up the command row for Menu_Id and shows the search dialog.
 * CallGridVouchers runs the first stored procedure named in that row and shows its third result
 * table in a browse grid. The filter values, formatted dates, report kind and SqlCommand are kept
 * in static fields, so the grid handlers can reload the grid (Ctrl+R), open a per-row detail from
 * the second procedure (F5) or print (F7) without new input. CommandInfo and SysObj must be set
 * before any query method runs.
 */
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using JalroTra;
using System;

namespace COPHITH2
{
    class StartUp : StartupBase
    {
        public static FrmLoc _frmSearch;
        public static DataSet DataSourceReport = new DataSet();

        public static FormBrowse oBrowse;
        public static FormBrowse _formDetail;

        /// <summary>
        /// These hold the last filter values passed to CallGridVouchers; oBrowse_F5 and
        /// oBrowse_CTRL_R reuse them, so they only mean something after a first query.
        /// </summary>
        public static string Tk1 = string.Empty;
        public static string Tk2 = string.Empty;
        public static string Tk3 = string.Empty;
        public static string Tk_du = string.Empty;
        public static string Tk_KoGT = string.Empty;
        /// <summary>
        /// The dates are stored as yyyyMMdd text, or as empty when the input was empty; F5 sends
        /// these strings unchanged.
        /// </summary>
        public static string StartDate = string.Empty;
        public static string EndDate = string.Empty;
        public static int NoCo = 1;
        public static string Condition = string.Empty;
        /// <summary>
        /// Stays -1 until the first query, then becomes 1 when KindReport is true and 2 when it is
        /// false; GetTable4DetailShow returns empty for any other value.
        /// </summary>
        private static int KindStyleReport = -1;
        public static DataRow CommandInfo;
        public static string M_ma_nt0;
        public static DateTime M_ngay_ct0;

        #region Query data

        /// <summary>
        /// CallGridVouchers builds this command and QueryData runs it again as-is on reload, so a
        /// reload always uses the first query's parameters.
        /// </summary>
        private static SqlCommand cmd;

        public override void Run()
        {
            Namespace = "COPHITH2";
            try
            {
                // Without a command row nothing can be queried, so the user is told and the method
                // returns early.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(1235, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK,
                                      MessageBoxImage.Asterisk);
                    // Unless the current process is named ZalnoVel, the whole application shuts
                    // down; under that process, control just returns to the caller.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                // The title comes from column bar when M_LAN is "V" and from bar2 otherwise; the
                // browse grid is titled by the same rule.
                _frmSearch = new FrmLoc {Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString())};
                // This call blocks until the search dialog closes, so the shutdown below only runs
                // afterwards.
                _frmSearch.ShowDialog();

                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
        }

        /// <summary>
        /// Each call overwrites the static filters, the stored command and DataSourceReport.
        /// </summary>
        public static void CallGridVouchers(object StartDate, object EndDate, string tk1, string tk2, string tk3, string tkDu, string tkKoGT,int noCo, string AdvFilter, bool KindReport)
        {
            try
            {
                

                Tk1 = tk1;
                Tk2 = tk2;
                Tk3 = tk3;
                Tk_du = tkDu;
                Tk_KoGT = tkKoGT;
                KindStyleReport = KindReport ? 1 : 2;
                NoCo = noCo;
                Condition = AdvFilter;
                // An empty date object becomes ""; any other value must be a DateTime and is
                // formatted as yyyyMMdd, so the procedure receives plain digits.
                StartUp.StartDate = string.IsNullOrEmpty(StartDate.ToString())
                                        ? ""
                                        : string.Format("{0:yyyyMMdd}", (DateTime) StartDate);
                StartUp.EndDate = string.IsNullOrEmpty(EndDate.ToString())
                                      ? ""
                                      : string.Format("{0:yyyyMMdd}", (DateTime) EndDate);
                cmd = new SqlCommand();

                // store_proc holds two procedure names separated by '|'. The first feeds this
                // summary grid and the second the F5 detail, so "A|B" runs A here and B on F5.
                cmd.CommandText = "Exec " +
                    CommandInfo["store_proc"].ToString().Split('|')[0] +
                                  " @StartDate,@EndDate,@Tk1,@Tk2,@Tk3,@TkDu,@TkKoGT,@Condition,@NoCo,@M_LAN";
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartUp.StartDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = StartUp.EndDate;
                cmd.Parameters.Add("@Tk1", SqlDbType.VarChar).Value = tk1;
                cmd.Parameters.Add("@Tk2", SqlDbType.VarChar).Value = tk2;
                cmd.Parameters.Add("@Tk3", SqlDbType.VarChar).Value = tk3;
                cmd.Parameters.Add("@TkDu", SqlDbType.VarChar).Value = tkDu;
                cmd.Parameters.Add("@TkKoGT", SqlDbType.VarChar).Value = tkKoGT;
                // The filter is always prefixed with " AND ", and an empty filter still sends "
                // AND ".
                cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = " AND " + AdvFilter;
                cmd.Parameters.Add("@NoCo", SqlDbType.Int).Value = noCo;
                cmd.Parameters.Add("@M_LAN", SqlDbType.Char).Value = M_LAN;

                // The result sets are expected in this order: table 0 holds the browse field
                // lists, table 1 the totals and table 2 the detail rows.
                DataSourceReport = SysObj.ExcuteReader(cmd);
                // tbInfo adds the dates as dd/MM/yyyy text as a fourth table, after the
                // procedure's three.
                var dt = new DataTable("tbInfo");
                dt.Columns.Add("StartDate");
                dt.Columns.Add("EndDate");
                dt.Rows.Add(((DateTime)StartDate).ToString("dd/MM/yyyy"), ((DateTime)EndDate).ToString("dd/MM/yyyy"));
                DataSourceReport.Tables.Add(dt);

                // The grid binds to a copy, so its view is separate from the tables kept for
                // printing; the copy is taken before the tables are renamed.
                var dtMain = DataSourceReport.Tables[2].Copy();
                DataSourceReport.Tables[1].TableName = "tbTong";
                DataSourceReport.Tables[2].TableName = "tbDetail";

                var vbrowse = DataSourceReport.Tables[0].Rows[0][0].ToString();
                // The first cell holds two field lists separated by '|'. The first list is used
                // when KindReport is true and the second when it is false.
                string browsefields = KindReport == false ? vbrowse.Split('|')[1] : vbrowse.Split('|')[0];

                oBrowse = new FormBrowse(SysObj, dtMain.DefaultView, browsefields);
                // F7 prints, F5 opens the detail for the active row, and Ctrl+R reloads the grid.
                oBrowse.F7 += oBrowse_F7;
                oBrowse.F5 += oBrowse_F5;
                oBrowse.CTRL_R += oBrowse_CTRL_R;
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V")?CommandInfo["bar"].ToString():CommandInfo["bar2"].ToString());
                oBrowse.frmBrw.LanguageID = "COPHITH2_1";
                oBrowse.ShowDialog();

                // This runs after the browse dialog closes, and the search form is closed after
                // it.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();

                _frmSearch.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public static void QueryData(bool isFirstLoad, object StartDate, object EndDate, string tk1, string tk2, string tk3,
                                     string tkDu, string tkKoGT,int noCo, string AdvFilter, bool KindReport)
        {
            try
            {
                // The first load builds the command and opens the grid; later loads rerun the
                // stored command and refill the existing grid.
                if (isFirstLoad)
                {
                    CallGridVouchers(StartDate, EndDate, tk1, tk2, tk3, tkDu, tkKoGT, noCo, AdvFilter, KindReport);
                }
                else
                {
                    // On this path the date, account and filter arguments are not used; the
                    // command keeps the values that CallGridVouchers set.
                    var ds = SysObj.ExcuteReader(cmd);
                    var dtMain = ds.Tables[2].Copy();
                    // The field lists come from the first load's result, not from this rerun.
                    var vbrowse = DataSourceReport.Tables[0].Rows[0][0].ToString();
                    string browsefields = KindReport == false ? vbrowse.Split('|')[1] : vbrowse.Split('|')[0];
                    oBrowse.BrowseFields = browsefields;
                    // The layouts are cleared and rebuilt for the new table, and the old summaries
                    // are removed before UpdateSumaryFields adds them again.
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Add(SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, browsefields, dtMain));
                    oBrowse.frmBrw.oBrowse.DataSource = dtMain.DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reloads with the stored filters; the dates are read from the search form, but the
            // rerun command does not use them.
            QueryData(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, Tk1, Tk2, Tk3, Tk_du, Tk_KoGT, NoCo, Condition, KindStyleReport == 1 ? true : false);
        }

        static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // Only data rows open a detail; a header row, a summary row or no selection
                // returns without action.
                if (oBrowse.ActiveRecord == null ||
                    ((Record)(oBrowse.ActiveRecord)).RecordType != RecordType.DataRecord) return;

                string v_ma_phi;
                string v_ma_vv;
                string v_ten_ct = string.Empty;

                v_ma_phi = oBrowse.ActiveRecord.Cells["ma_phi"].Value.ToString().Trim();
                // The displayed name comes from ten_phi when the language is V and from ten_phi2
                // otherwise.
                if (M_LAN == "V")
                    v_ten_ct = oBrowse.ActiveRecord.Cells["ten_phi"].Value.ToString().Trim();
                else
                    v_ten_ct = oBrowse.ActiveRecord.Cells["ten_phi2"].Value.ToString().Trim();


                // A row with a blank code has no detail to load.
                if (string.IsNullOrEmpty(v_ma_phi)) return;

                var detailCmd = new SqlCommand();

                // Uses the second name in store_proc, with the same filters as the summary plus
                // the row's ma_phi.
                detailCmd.CommandText = "Exec " +
                    CommandInfo["store_proc"].ToString().Split('|')[1] +
                                  " @StartDate, @EndDate,@Tk1,@Tk2,@Tk3,@TkDu,@TkKoGT,@Condition,@NoCo,@ma_phi";
                // StartDate and EndDate here are the static yyyyMMdd strings, not DateTime values.
                detailCmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartDate;
                detailCmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = EndDate;
                detailCmd.Parameters.Add("@Tk1", SqlDbType.VarChar).Value = Tk1;
                detailCmd.Parameters.Add("@Tk2", SqlDbType.VarChar).Value = Tk2;
                detailCmd.Parameters.Add("@Tk3", SqlDbType.VarChar).Value = Tk3;
                detailCmd.Parameters.Add("@TkDu", SqlDbType.VarChar).Value = Tk_du;
                detailCmd.Parameters.Add("@TkKoGT", SqlDbType.VarChar).Value = Tk_KoGT;
                detailCmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = " AND " + Condition;
                detailCmd.Parameters.Add("@NoCo", SqlDbType.Int).Value = NoCo;
                detailCmd.Parameters.Add("@ma_phi", SqlDbType.Char).Value = v_ma_phi;

                var data = SysObj.ExcuteReader(detailCmd);

                var dtMain = data.Tables[0].Copy();
                // GetTable4DetailShow picks the detail grid's field list from the language and the
                // report kind.
                _formDetail = new FormBrowse(SysObj, dtMain.DefaultView,GetTable4DetailShow(KindStyleReport));

                // Esc closes only the detail window and leaves the summary grid open.
                _formDetail.Esc += oBrowse_Esc;
                _formDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                _formDetail.frmBrw.Title = (M_LAN.Equals("V") ? "Chi tiet ps cua: " : "Details arise of: ") + v_ma_phi +
                                           " - " + SysFunc.Cat_Dau(v_ten_ct);
                _formDetail.frmBrw.LanguageID = "COPHITH2_2";
                _formDetail.ShowDialog();
                
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Closes the window of whichever FormBrowse raised the event.
        /// </summary>
        static void oBrowse_Esc(object sender, EventArgs e)
        {
            (sender as FormBrowse).frmBrw.Close();
        }

        #endregion

        static void oBrowse_F7(object sender, EventArgs e)
        {
            var frmPrint = new frmPrint();

            // In report kind 1, each tbTong column whose caption passes the test is removed from
            // both tbTong and tbDetail. The loop walks a copy of the columns, so removing columns
            // from the original does not disturb it.
            if (KindStyleReport == 1)
            {
                var cols = DataSourceReport.Tables[1].Copy().Columns;
                foreach (DataColumn col in cols)
                {
                    if (col.Caption.ToUpper().IndexOf("n_nt") == 0 || col.Caption.ToUpper().IndexOf("T_n_nt") == 0)
                    {
                        DataSourceReport.Tables[2].Columns.Remove(col.Caption);
                        DataSourceReport.Tables[1].Columns.Remove(col.Caption);
                    }
                }
            }
            // The ?. operator skips disposal when no print set has been assigned.
            frmPrint.DsPrint?.Dispose();
            // The print form gets a copy, so changes it makes do not reach DataSourceReport.
            frmPrint.DsPrint = DataSourceReport.Copy();
            // tbHeader and tbValue are added empty. tbHeader has four header columns, and tbValue
            // has the code and name columns plus four value columns and four t_value total
            // columns, all decimal.
            var header = new DataTable("tbHeader");
            header.Columns.Add("header1");
            header.Columns.Add("header2");
            header.Columns.Add("header3");
            header.Columns.Add("header4");

            var dt = new DataTable("tbValue");
            dt.Columns.Add("maphi");
            dt.Columns.Add("tenphi");
            dt.Columns.Add("value1", typeof(decimal));
            dt.Columns.Add("value2", typeof(decimal));
            dt.Columns.Add("value3", typeof(decimal));
            dt.Columns.Add("value4", typeof(decimal));

            dt.Columns.Add("t_value1", typeof(decimal));
            dt.Columns.Add("t_value2", typeof(decimal));
            dt.Columns.Add("t_value3", typeof(decimal));
            dt.Columns.Add("t_value4", typeof(decimal));

            var rheader = header.NewRow();
            frmPrint.DsPrint.Tables.Add(header);
            frmPrint.DsPrint.Tables.Add(dt);
            frmPrint.ShowDialog();
        }
        /// <summary>
        /// Returns the detail field list for the current language and report kind. It gives
        /// Vbrowse1 or Vbrowse2 when M_LAN is V in any letter case, Ebrowse1 or Ebrowse2 otherwise,
        /// and an empty string for a kind other than 1 or 2.
        /// </summary>
        public static string GetTable4DetailShow(int KindReport)
        {
            string retval=string.Empty;
            switch (M_LAN.ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            retval = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 2:
                            retval = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            retval = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 2:
                            retval = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return retval;
        }
    }
}

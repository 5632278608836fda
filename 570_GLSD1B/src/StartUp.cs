/*
 * Drives the report. Run reads system options and the menu's command row, then opens the filter
 * form modally. The form's OK calls CallGridGLSD1B, which runs the stored procedure named in that
 * row and shows the results in a FormBrowse grid. All handlers share state through static fields:
 * the reused SqlCommand, the current DataSet, the template and the form. The first load builds the
 * command and grid and blocks in ShowDialog. Later refreshes, from CTRL_R or from OK after CTRL_L,
 * reuse both and only reset parameter values and layouts.
 */
using System;
using System.Linq;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using System.Windows.Controls;
using LorlaNor.SM.FormBrowse;
using LorlaNor;
using SmReport;
using SmErrorLib;

namespace GLSD1B
{
    internal class StartUp : StartupBase
    {
        #region Functions

        public static FormBrowse oBrowse;
        /// <summary>
        /// Replaced on every load. After each call it holds tbDetail, tbTongDorsarel and tbInfo.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Stays -1 until the first load. F7 passes it to ReportManager as the report style.
        /// </summary>
        public static int kindStyleReport = -1;
        public static FrmGLSD1B _frmGLSD1B;
        public static DataRow commandInfo;
        public static string M_ma_nt0;
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Created once and reused. The first load sets its text and adds its parameters, and
        /// refreshes only change parameter values, so they depend on that first load.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();

        /// <summary>
        /// Numeric format strings, taken from options, used for the foreign-currency and local
        /// totals.
        /// </summary>
        public static string M_IP_TIEN_NT = string.Empty;
        public static string M_IP_TIEN = string.Empty;

        public override void Run()
        {

            StartupBase.Namespace = "GLSD1B";



            try
            {
                
                // The cast expects the system variable to hold a DateTime. Any exception in these
                // reads is logged, and the form is then never shown.
                M_ngay_ct0 =(DateTime) StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
                M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
                commandInfo = SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);
                M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
                // Without a command row for the menu id, nothing is shown and Run returns.
                if (commandInfo != null)
                {
                    _frmGLSD1B = new FrmGLSD1B();
                    // The title comes from the Bar column for M_LAN "V", otherwise from Bar2,
                    // passed through SysFunc.Cat_Dau.
                    if (M_LAN == "V")
                        _frmGLSD1B.Title = SysFunc.Cat_Dau(commandInfo["Bar"].ToString());
                    else
                        _frmGLSD1B.Title = SysFunc.Cat_Dau(commandInfo["Bar2"].ToString());
                    // Blocks until the filter form really closes. After a first grid load,
                    // CallGridGLSD1B does that closing.
                    _frmGLSD1B.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// A row counts as empty when both du_no and du_co are null, DBNull or zero. For example,
        /// du_no 0 with du_co DBNull is empty, but du_no 0 with du_co 5 is not. Values are unboxed
        /// as decimal, so both columns must hold decimals.
        /// </summary>
        private static bool IsEmpty(DataRow r)
        {
            object v = r["du_no"];
            if (v != null && v != DBNull.Value && ((decimal)v) != 0) return false;

            v = r["du_co"];
            if (v != null && v != DBNull.Value && ((decimal)v) != 0) return false;

            return true;
        }

        /// <summary>
        /// Unsubscribes itself after attaching the handler, so the RecordsInViewChanged hook is
        /// added once per grid even if Loaded fires again.
        /// </summary>
        private static void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = (BasicGridView)sender;
            // Each time the visible records change, every data row whose bold column reads "1" is
            // drawn bold and every other row normal. Records without a presenter are skipped.
            grid.RecordsInViewChanged += new EventHandler<Infragistics.Windows.DataPresenter.Events.RecordsInViewChangedEventArgs>((s, args) => {
                for (var recordindex = 0; recordindex < grid.Records.Count; recordindex++) {
                    var dataRecord = grid.Records[recordindex] as Infragistics.Windows.DataPresenter.DataRecord;
                    if (dataRecord == null) continue;

                    var recordPresenter = Infragistics.Windows.DataPresenter.RecordPresenter.FromRecord(dataRecord);
                    if (recordPresenter != null && dataRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                    {
                        var rowView = dataRecord.DataItem as DataRowView;
                        if (rowView["bold"].ToString().Equals("1"))
                        {
                            recordPresenter.FontWeight = System.Windows.FontWeights.Bold;
                        }
                        else
                        {
                            recordPresenter.FontWeight = FontWeights.Normal;
                        }
                    }
                }
            });
            grid.Loaded -= DataGrid_Loaded;
        }

        /// <summary>
        /// Builds the one-row tbInfo table holding the end-date text. The value comes from the
        /// column default, so the added row gets den_ngay without being set.
        /// </summary>
        public static DataTable CreateTableInfo(string den_ngay)
        {
            DataTable tbl = new DataTable();
            tbl.TableName = "tbInfo";

            DataColumn cols = new DataColumn("ngay_ct2", typeof(string));
            cols.DefaultValue = den_ngay;
            tbl.Columns.Add(cols);

            DataRow r = tbl.NewRow();
            tbl.Rows.Add(r);
            return tbl;
        }
        /// <summary>
        /// isFirstLoad chooses between building everything and refreshing in place. kindReport is
        /// the template: it picks the column list, whether empty rows are dropped, and the report
        /// style.
        /// </summary>
        public static void CallGridGLSD1B(bool isFirstLoad, object EndDate, string strFilter, string ma_dvcs, int kindReport)
        {
            DataTable dt1;
            string fieldShow_;

            if (isFirstLoad)
            {
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @Ngay, @Tk,@Ma_dvcs, @Nt";
                // A first load retried after a failure adds the parameters anew.
                cmd.Parameters.Clear();
                // An empty end date is sent as an empty string; otherwise it is formatted as
                // yyyyMMdd, e.g. 31 Dec 2023 becomes "20231231".
                cmd.Parameters.Add("@Ngay", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@Tk", SqlDbType.NVarChar).Value = strFilter;
                // The unit code is sent as a prefix: "01" becomes "01%", and an empty box becomes
                // "%".
                cmd.Parameters.Add("@Ma_dvcs", SqlDbType.NVarChar).Value = ma_dvcs + "%";
                cmd.Parameters.Add("@Nt", SqlDbType.Int).Value = kindReport;

                // The procedure must return at least two tables: detail rows first, then a totals
                // table whose first row feeds the summary below. F7 refers to tbDetail by name.
                dsReport = (DataSet)StartupBase.SysObj.ExcuteReader(cmd);

                dsReport.Tables[0].TableName = "tbDetail";
                dsReport.Tables[1].TableName = "tbTongDorsarel";
                // Uses the date box text as typed, not the DateTime sent to the procedure.
                dsReport.Tables.Add(CreateTableInfo(_frmGLSD1B.txtDenNgay.Text.ToString().Trim()));

                kindStyleReport = kindReport;
                // The grid binds to the detail table's DefaultView, so rows deleted further down
                // also leave the grid.
                oBrowse = new FormBrowse(SysObj, dsReport.Tables[0].DefaultView, fieldShow(kindStyleReport));

                // Esc does nothing, F7 previews, CTRL_R refreshes with the form's current values,
                // and CTRL_L reopens the filter form.
                oBrowse.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo["bar"].ToString());
                if (M_LAN != "V")
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo["bar2"].ToString());

                // Bold styling is attached once the grid has loaded; see DataGrid_Loaded.
                oBrowse.DataGrid.Loaded += DataGrid_Loaded;

            }
            else
            {
                // Refresh path: only the values change, reusing the parameters added by the first
                // load.
                cmd.Parameters["@Ngay"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters["@Tk"].Value = strFilter;
                cmd.Parameters["@Ma_dvcs"].Value = ma_dvcs + "%";
                cmd.Parameters["@Nt"].Value = kindReport;

                // Built from the current end date, because the reload replaces dsReport, which
                // then holds only the two procedure tables.
                dt1 = CreateTableInfo(_frmGLSD1B.txtDenNgay.Text.ToString().Trim());

                dsReport = (DataSet)StartupBase.SysObj.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbDetail";
                dsReport.Tables[1].TableName = "tbTongDorsarel";
                dsReport.Tables.Add(dt1);

                kindStyleReport = kindReport;
                fieldShow_ = fieldShow(kindStyleReport);

                // Layout and sum fields are rebuilt because the template may have changed the
                // column list.
                oBrowse.DataGrid.FieldLayouts.Clear();
                Infragistics.Windows.DataPresenter.FieldLayout mFieldLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, fieldShow_, dsReport.Tables[0]);
                oBrowse.DataGrid.FieldLayouts.Add(mFieldLayout);
                SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, fieldShow_);

                oBrowse.DataGrid.DataSource = dsReport.Tables[0].DefaultView;
                // Old summaries are cleared before UpdateSumaryFields so they are not stacked on
                // top of those from the previous load.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }

            // Template 0 drops accounts with neither a debit nor a credit balance. AcceptChanges
            // removes the deleted rows from the table.
            if (kindReport == 0)
            {
                var emptyRows = dsReport.Tables[0].Rows.Cast<DataRow>().Where(x => IsEmpty(x));
                foreach (DataRow x in emptyRows) x.Delete();

                dsReport.Tables[0].AcceptChanges();
            }
            // The totals come from tbTongDorsarel, not from the rows shown. Null or unparsable values
            // print as 0; foreign columns use M_IP_TIEN_NT and local ones M_IP_TIEN.
            oBrowse.AddValueSummary(new string[] { (StartupBase.M_LAN == "V" ? "ten_tk" : "ten_tk2"), "du_no_nt", "du_co_nt", "du_no", "du_co" },
                                     new string[] { (StartupBase.M_LAN == "V" ? "Tổng cộng:" : "Total:"), DecimalTryParse(dsReport.Tables[1].Rows[0]["du_no_nt"]).ToString(M_IP_TIEN_NT),
                                                            DecimalTryParse(dsReport.Tables[1].Rows[0]["du_co_nt"]).ToString(M_IP_TIEN_NT),
                                                           DecimalTryParse(dsReport.Tables[1].Rows[0]["du_no"]).ToString(M_IP_TIEN), DecimalTryParse(dsReport.Tables[1].Rows[0]["du_co"]).ToString(M_IP_TIEN)});
            // Only the first load opens the grid. When ShowDialog returns, the hide-on-close
            // handler is removed first, so the filter form closes for real and Run's ShowDialog
            // returns.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "GLSD1BBrowse";
                oBrowse.ShowDialog();
                _frmGLSD1B.Closing -= FrmGLSD1B_Closing;
                _frmGLSD1B.Close();
            }
        }

        /// <summary>
        /// Refreshes in place with whatever the hidden filter form currently holds.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int kindReport = Convert.ToInt16(_frmGLSD1B.cbmau_bc.Value);
            CallGridGLSD1B(false, _frmGLSD1B.txtDenNgay.Value, _frmGLSD1B.getFilter(), _frmGLSD1B.txtMaDVCS.Text.Trim(), kindReport);
        }
        /// <summary>
        /// Shows the filter form again so its OK refreshes the open grid. Closing is unhooked and
        /// then hooked, so repeated CTRL_L keeps exactly one handler.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmGLSD1B.isFirstLoad = false;
            _frmGLSD1B.Visibility = System.Windows.Visibility.Visible;
            _frmGLSD1B.txtTaiKhoan.IsFocus = true;

            _frmGLSD1B.Closing -= FrmGLSD1B_Closing;
            _frmGLSD1B.Closing += FrmGLSD1B_Closing;
        }
        /// <summary>
        /// Cancels the close and hides the form, so the static _frmGLSD1B stays usable for later
        /// refreshes.
        /// </summary>
        private static void FrmGLSD1B_Closing(object ss, System.ComponentModel.CancelEventArgs ee)
        {
            ee.Cancel = true;
            _frmGLSD1B.Visibility = System.Windows.Visibility.Hidden;
        }
        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }

        public static void oBrowse_F7(object sender, EventArgs e)
        {
            // The preview runs between DSCopyWithFilter, given the grid and tbDetail, and
            // ResetFilter on tbDetail. It uses the rep_file report and the current template.
            ReportManager report = new ReportManager(SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);

            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            report.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }



        /// <summary>
        /// Picks the grid column list from the command row: V columns for M_LAN "V" and E columns
        /// otherwise, with suffix 1 for template 0 and 2 for template 1. Any other template yields
        /// an empty string. M_LAN is read fresh from options and upper-cased here.
        /// </summary>
        public static string fieldShow(int kindReport)
        {
            string fieldShow = string.Empty;
            string M_LAN = SysObj.GetOption("M_LAN").ToString().ToUpper();

            switch (M_LAN)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 0:
                            fieldShow = commandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            fieldShow = commandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    { 
                        case 0:
                            fieldShow = commandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            fieldShow = commandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return fieldShow;
        }
        /// <summary>
        /// Returns 0 for null or for text that does not parse. DBNull.Value turns into an empty
        /// string, which fails to parse, so it also gives 0. Parsing uses the current culture.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal result = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out result);

            return result;
        }
        #endregion
    }
}

/*
 * Runs one report. Run loads the menu's command row, sets the title and shows the filter dialog
 * modally, then ends the process once that dialog returns. CallReport runs the first stored
 * procedure named in the row's store_proc field. It keeps the result as the "tbDetail" table of
 * the shared dsReport and shows it in a browse grid that is built on the first load and refilled
 * on later loads. Grid keys reuse the static filter fields: CTRL_L reopens the filter, CTRL_R
 * reloads, F5 drills into the second procedure, and F7 or Ctrl+P preview dsReport.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using LorlaNor;
using LorlaNor.SM.FormBrowse;

namespace COHDMTH1
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Set by Run and read by every other method, so none of them can run before Run has found
        /// a command row.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// Holds at most one "tbDetail" table across reloads, and both report previews read this
        /// table.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// StartDate and EndDate are kept as yyyyMMdd strings, or "" when no date is set, so the F5
        /// drill-down can pass the same range.
        /// </summary>
        private static String StartDate = String.Empty;
        private static String EndDate = String.Empty;
        private static String Condition = String.Empty;
        /// <summary>
        /// Stays at -1 until CallReport runs; GetTableShow uses it to choose a layout (0 or any
        /// other value) and the report manager also receives it.
        /// </summary>
        private static int KindStyleReport = -1;
        /// <summary>
        /// "1" or "2" makes GetTableShow drop one pair of amount columns; F7 passes "*" on to the
        /// report as "0".
        /// </summary>
        private static string Noco = "*";
        public static string Title = "";

        /// <summary>
        /// Created only when CallReport runs with isFirstLoad true; reloads reuse this grid and its
        /// key handlers, so a first load must come before them.
        /// </summary>
        private static FormBrowse oBrowse;
        /// <summary>
        /// CallReport and the key handlers read the loai_hd and account controls from this dialog.
        /// </summary>
        private static FrmFilter _Form;
        private static SqlCommand cmd;
              
        public override void Run()
        {
            Namespace = "COHDMTH1";
            CommandInfo = SysFunc.GetCommandInfo(Menu_Id);
            // With no command row, Run returns at once and never reaches Environment.Exit.
            if (null == CommandInfo)
                return;
            // Language "V" uses the bar column, and any other language uses bar2.
            Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            
            _Form = new FrmFilter();
         
            _Form.Title = Title;
            // ShowDialog blocks here. When it returns, Environment.Exit ends the whole process,
            // including any windows that are still open.
            _Form.ShowDialog();

            Environment.Exit(0);
        }

        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay)
        {
            DataTable tableInfo = new DataTable("tableInfo");
            tableInfo.Columns.Add("ngay_ct1");
            tableInfo.Columns.Add("ngay_ct2");
            tableInfo.Columns.Add("ma_nt0");//Ma ngoai te dang lam viec

            // Gives display text such as "05-03-2024" for 5 March 2024. If the value's text is
            // empty the result is "", otherwise the value must be a DateTime for the cast to work.
            String xtu_ngay = String.IsNullOrEmpty(tu_ngay.ToString()) ? "" : String.Format("{0:dd-MM-yyyy}", (DateTime)tu_ngay);
            String xden_ngay = String.IsNullOrEmpty(den_ngay.ToString()) ? "" : String.Format("{0:dd-MM-yyyy}", (DateTime)den_ngay);
            tableInfo.Rows.Add(new object[] { xtu_ngay, xden_ngay, M_MA_NT0 });
            return tableInfo;
        }

        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay, string tk, string ten_tk, string condition, int mau_bc, string ghi_no_co)
        {
            Condition = condition;
            KindStyleReport = mau_bc;
            Noco = ghi_no_co;
            DataTable tbDetail;

            string store_proc = CommandInfo["store_proc"].ToString();
            string tableShow = GetTableShow(KindStyleReport, false, Noco);

            // The same date becomes "20240305", which is the form sent as the Char date
            // parameters.
            StartDate = String.IsNullOrEmpty(tu_ngay.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            EndDate = String.IsNullOrEmpty(den_ngay.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)den_ngay);

            if (isFirstLoad)
            {
                cmd = new SqlCommand();
                // Only the part of store_proc before the first '|' is used here; F5 uses the part
                // after it.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @ngay_ct1, @ngay_ct2, @tk, @noco, @Loaihd,@condition";
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = StartDate;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = EndDate;
                cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@noco", SqlDbType.Char, 1).Value = Noco;
                cmd.Parameters.Add("@Loaihd", SqlDbType.Char, 1).Value = (_Form.txtLoai_hd.Text).Trim();
                cmd.Parameters.Add("@condition", SqlDbType.NVarChar).Value = condition;

                // The first result table is taken out of dsResult before it goes into dsReport,
                // because a DataTable can belong to only one DataSet.
                DataSet dsResult = Sql.ExcuteReader(cmd);
                tbDetail = dsResult.Tables[0];
                dsResult.Tables.Remove(tbDetail);
                tbDetail.TableName = "tbDetail";
                dsReport.Tables.Add(tbDetail);
                oBrowse = new FormBrowse(tbDetail.DefaultView, tableShow);
                // The handlers are attached only once, on the first load, because later loads keep
                // this same grid.
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);

                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                // The title adds the account code and its name, taken from ten_tk or ten_tk2 of
                // the filter's account lookup row.
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() + ", tk " + _Form.txttk.Text.Trim() + " - " + _Form.txttk.RowResult["ten_tk"].ToString()
                                                                        : CommandInfo["bar2"].ToString() + ", account " + _Form.txttk.Text.Trim() + " - " + _Form.txttk.RowResult["ten_tk2"].ToString());

            }
            else
            {
                cmd = new SqlCommand();
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @ngay_ct1, @ngay_ct2, @tk, @noco,@Loaihd, @condition";
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = StartDate;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = EndDate;
                cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@noco", SqlDbType.Char, 1).Value = Noco;
                cmd.Parameters.Add("@Loaihd", SqlDbType.Char, 1).Value = (_Form.txtLoai_hd.Text).Trim();
                cmd.Parameters.Add("@condition", SqlDbType.NVarChar).Value = condition;
                // The old table is removed first, because DataSet.Tables.Add throws if a table
                // named "tbDetail" already exists.
                if (dsReport.Tables.Contains("tbDetail"))
                    dsReport.Tables.Remove("tbDetail");

                DataSet dsResult = Sql.ExcuteReader(cmd);
                tbDetail = dsResult.Tables[0];
                dsResult.Tables.Remove(tbDetail);
                tbDetail.TableName = "tbDetail";
                // The field layout and sum fields are rebuilt from the new table before the grid
                // is rebound to it.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout fieldLayout = SysFunc.CreateFieldLayout(oBrowse.DataGrid as BasicGridView, tableShow, tbDetail);
                oBrowse.DataGrid.FieldLayouts.Add(fieldLayout);
                SysFunc.CreateSumFieldList(oBrowse.DataGrid as BasicGridView, tableShow);

                oBrowse.DataGrid.DataSource = tbDetail.DefaultView;
                dsReport.Tables.Add(tbDetail);

                // Old summary definitions are cleared, then UpdateSumaryFields builds them again
                // for the new data.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();

                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() + ", tk " + _Form.txttk.Text.Trim() + " - " + _Form.txttk.RowResult["ten_tk"].ToString()
                                                                        : CommandInfo["bar2"].ToString() + ", account " + _Form.txttk.Text.Trim() + " - " + _Form.txttk.RowResult["ten_tk2"].ToString());
            }
            // Runs on both paths, so rows whose tag column is "0" are colored again after each
            // load.
            oBrowse.SetRowColorByTag("tag", "0");
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "COHDMTH1_1";
                // The browse dialog blocks until it is closed, and only then is the filter form
                // closed.
                oBrowse.ShowDialog();

                _Form.Close();
            }
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Clearing the dialog's flag marks any later run from the dialog as a reload into the
            // existing grid.
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            // The focus is set at Background priority so it runs after the dialog has become
            // visible.
            _Form.Dispatcher.BeginInvoke(new Action(() =>
            {
                _Form.txttk.IsFocus = true;
            }), System.Windows.Threading.DispatcherPriority.Background);
           
            // A new handler is added on each press. Once one is attached, closing the filter only
            // hides it, so its values stay for the next reload.
            _Form.Closing += (ss, ee) =>
            {
              
                    ee.Cancel = true;
                    _Form.Visibility = Visibility.Hidden;
            };
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reloads with the dialog's current dates and account but keeps the stored condition,
            // style and side.
            CallReport(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.txttk.Text, _Form.tblten_tk.Text, Condition, KindStyleReport, Noco);
             
        }

        private static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl+P previews all of dsReport, without applying the grid's filter the way F7 does.
            if (Keyboard.IsKeyDown(Key.P) && System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Control)
            {
                SmReport4.ReportManager rpt = new SmReport4.ReportManager(CommandInfo["rep_file"].ToString(), KindStyleReport);
                rpt.Preview(dsReport);
            }

        }

        /// <summary>
        /// Esc is wired only to the drill-down windows opened by F5.
        /// </summary>
        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            ((FormBrowse)sender).frmBrw.Close();
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport4.ReportManager rpt = new SmReport4.ReportManager(CommandInfo["rep_file"].ToString(), KindStyleReport, Noco.Equals("*") ? "0" : Noco);
            // F7 copies the grid's filtered rows into tbDetail, previews them, then restores the
            // full table for later actions.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            rpt.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
            // Summary or group rows carry no ma_hdm, so only data records open a drill-down.
            if (oBrowse.ActiveRecord == null) return;
            if (oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;

            var drv = oBrowse.ActiveRecord.DataItem as DataRowView;
            SqlCommand cmdDetail = new SqlCommand();
            // Uses the second '|' segment of store_proc. If there is no '|', indexing [1] throws.
            cmdDetail.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @mahdm, @tk, @tkdu, @StartDate, @EndDate, @Noco, @Condition";
            cmdDetail.Parameters.Add("@mahdm", SqlDbType.VarChar).Value = drv["ma_hdm"].ToString().Trim();
            // An account "131" is sent as "131%", and tkdu is sent as "%".
            cmdDetail.Parameters.Add("@tk", SqlDbType.VarChar).Value = _Form.txttk.Text.Trim() + "%";
            cmdDetail.Parameters.Add("@tkdu", SqlDbType.VarChar).Value = "%";
            cmdDetail.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartDate;
            cmdDetail.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = EndDate;
            cmdDetail.Parameters.Add("@Noco", SqlDbType.VarChar).Value = Noco;
            cmdDetail.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = Condition;

            // Passing detail true makes GetTableShow pick the second layout segment.
            FormBrowse oBrowseDetail = new FormBrowse(Sql.ExcuteReader(cmdDetail).Tables[0].DefaultView, GetTableShow(KindStyleReport, true, Noco));
            oBrowseDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
            oBrowseDetail.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);

            oBrowseDetail.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? "Chi tiet phat sinh cua: " : "Details arising from: ") + oBrowse.ActiveRecord.Cells["ma_hdm"].Value.ToString().Trim() + " - " + oBrowse.ActiveRecord.Cells["dien_giai"].Value.ToString().Trim());

            oBrowseDetail.AddValueSummary(new String[] { "so_ct" }, new string[] { M_LAN.Equals("V") ? "Tổng cộng:" : "Total:" });
            // The format comes from an option, so an option value of "N2" gives "{0:N2}".
            oBrowseDetail.AddTotalSummary(new String[] { "ps_no_nt", "ps_co_nt" }, "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", SummaryCalculator.Sum);
            oBrowseDetail.AddTotalSummary(new String[] { "ps_no", "ps_co" }, "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", SummaryCalculator.Sum);
            oBrowseDetail.frmBrw.LanguageID = "COHDMTH1_2";
            oBrowseDetail.ShowDialog();
        }

        /// <summary>
        /// Picks Vbrowse or Ebrowse by language and the 1 or 2 column by whether mau_bc is 0, then
        /// takes segment 0 for the main grid or 1 for the detail grid. For example, "E" with mau_bc
        /// 1, detail true and "2" takes Ebrowse2's second segment and removes ps_no and ps_no_nt.
        /// </summary>
        private static string GetTableShow(int mau_bc, bool detail, string ghi_no_co)
        {
            string tableShow = string.Empty;
            switch (M_LAN)
            {
                case "V":
                    tableShow = (mau_bc != 0 ? CommandInfo["Vbrowse2"]
                                : CommandInfo["Vbrowse1"]).ToString().Split('|')[detail ? 1 : 0]; break;
                default:
                    tableShow = (mau_bc == 0 ? CommandInfo["Ebrowse1"]
                                : CommandInfo["Ebrowse2"]).ToString().Split('|')[detail ? 1 : 0]; break;
            }
        
            switch (ghi_no_co)
            {
                case "1":
                    tableShow = BrowseHelper.RemoveFields(tableShow, "ps_co;ps_co_nt".Split(';')); break;
                case "2":
                    tableShow = BrowseHelper.RemoveFields(tableShow, "ps_no;ps_no_nt".Split(';')); break;
            } 
            return tableShow;
        }

        /// <summary>
        /// Returns 0 for null or for text that does not parse as a double.
        /// </summary>
        private static double DoubleTryParse(object value)
        {
            double result = 0;
            if (value != null)
                double.TryParse(value.ToString(), out result);
            return result;
        }
    }

}

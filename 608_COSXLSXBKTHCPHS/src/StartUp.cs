/*
 * Runs the report session. Run looks up the command row for Menu_Id and opens FormLoc modally.
 * FormLoc's OK calls CallReport, which on first load runs the stored procedure named first in
 * store_proc and shows the result in a modal grid. In the grid, Ctrl+R reruns the query with the
 * hidden form's current values, Ctrl+L shows the form again, and F5 opens a detail grid for the
 * active row using the second procedure. All of this shares state through static fields: the
 * command, its result set, the grid, the form and the procedure names. A refresh therefore depends
 * on an earlier first-load call having built them.
 */
namespace COSXLSX.BKTHCPHS
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Windows;
    using System.Windows.Input;
    using JalroTra;
    using LorlaNor.SM.FormBrowse;
    using SmErrorLib;
    using Infragistics.Windows.Editors;
    
    class StartUp : StartupBase
    {
        public static string Title = "";
        public static string M_ma_nt0;
        /// <summary>
        /// The refresh branch only sets parameters by name, so they must first have been created by
        /// a first-load call.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static DataSet ds = new DataSet();
        /// <summary>
        /// View name that FormLoc's GridSearch builds filter conditions against.
        /// </summary>
        public static string sqlTableView = "v_Cosxlsx-thcphs";
        private static FormBrowse oBrowse;
        private static int KindStyleReport = -1;

        public static DataTable dtInfo;
        private static DataRow CommandInfo;
        public static DateTime ngayKy1;
        public static DateTime StartDate;
        public static int nam;
        public static int ky;
        
        private static FormLoc _frmLoc;
        /// <summary>
        /// False while the main grid dialog is open. The Closing handler added on Ctrl+L reads it
        /// to decide between hiding the form and letting it close.
        /// </summary>
        private static bool browseClosed;
        /// <summary>
        /// store_proc split on '|': entry 0 is the summary procedure and entry 1 the detail
        /// procedure used by F5.
        /// </summary>
        private static string[] strstore;
        private static bool g_kindReport = false;
        private static string g_filter;

        public override void Run()
        {
            Namespace = "COSXLSX.BKTHCPHS";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();

                // When no command row exists for Menu_Id, Run returns without showing anything.
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);

                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    browseClosed = false;
                    LorlaNor.SysFunc.LoadIcon(_frmLoc);

                    // The same title is used for the filter form and the main grid.
                    Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    _frmLoc.Title = Title;
                    // Blocks for the whole session, because the grid is opened from inside
                    // FormLoc's OK handler; CallReport closes this dialog after the grid closes.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception e1)
            {
                MessageBox.Show(e1.Message);
            }
        }

        public static void CallReport(bool isFirstLoad, string ma_ytcp, string ma_dvcs, string filter, bool kindReport)
        {
            g_filter = filter;
            g_kindReport = kindReport;

            // Re-split on every call, so F5 always uses the current store_proc row.
            strstore = CommandInfo["store_proc"].ToString().Split('|');

            KindStyleReport = kindReport ? 0 : 1;


            try
            {
                if (isFirstLoad)
                {
                    // In T-SQL, EXEC @store runs the procedure whose name is held in @store. The
                    // four values go in by position: ma_ytcp, year, period (as @thang), unit code.
                    cmd.CommandText = "EXEC @store @ma_ytcp, @nam, @thang, @ma_dvcs";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore[0];
                    cmd.Parameters.Add("@ma_ytcp", SqlDbType.VarChar).Value = ma_ytcp;
                    cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
                    cmd.Parameters.Add("@thang", SqlDbType.Int).Value = ky;

                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    ds = SysObj.ExcuteReader(cmd);

                    // The first '|' segment of Vbrowse1 or Ebrowse1 is the main grid's browse
                    // definition; F5 uses the second segment. For example, "A|B" gives "A" here.
                    var v = StartupBase.SysObj.GetOption("M_LAN").ToString() == "V"
                       ? CommandInfo["Vbrowse1"].ToString().Split('|')[0]
                       : CommandInfo["Ebrowse1"].ToString().Split('|')[0];

                    if (ds != null && ds.Tables.Count > 0)
                    {
                        ds.Tables[0].TableName = "TableCT";

                        oBrowse = new FormBrowse(SysObj, ds.Tables["TableCT"].DefaultView, v);
                        // Ctrl+R and Ctrl+L share the GridKeyUp_CTRL_R delegate type but go to
                        // separate handlers.
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                        oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);

                        // Also routes an unmodified F5 keypress on the grid window to the detail
                        // view.
                        oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);


                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                        oBrowse.frmBrw.Title = Title;
                    }
                }
                else
                {
                    if (ds == null) return;

                    // Reuses the first load's command, so @store still holds the summary procedure
                    // name.
                    cmd.Parameters["@ma_ytcp"].Value = ma_ytcp;
                    cmd.Parameters["@nam"].Value = nam;
                    cmd.Parameters["@thang"].Value = ky;
                    cmd.Parameters["@ma_dvcs"].Value = ma_dvcs;
                    
                    ds.Tables.Clear();
                    ds = SysObj.ExcuteReader(cmd);
                    ds.Tables[0].TableName = "TableCT";

                    if (ds != null && ds.Tables.Count > 0)
                    {
                        // Rebinds the open grid to the new rows. Summary definitions are cleared
                        // and rebuilt so totals match the new data.
                        oBrowse.frmBrw.oBrowse.DataSource = ds.Tables["TableCT"].DefaultView;
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                        oBrowse.SetActiveRecord();
                    }
                }

                // Only the first load opens the grid, and ShowDialog blocks until the user closes
                // it. Refreshes from Ctrl+R or from the reopened form's OK return right after
                // rebinding.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "COSXLSX.BKTHCPHS_1";
                    oBrowse.ShowDialog();
                    // Must be set before Close so the Closing handler lets the form close rather
                    // than hiding it, which ends Run's ShowDialog.
                    browseClosed = true;

                    _frmLoc.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed query leaves the current grid as
                // it was.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Shows the hidden filter form again. Setting isFirstLoad to false sends its next OK down
        /// the refresh path. Focus is set at Background priority so it runs after the form is laid
        /// out. While the grid is open, the Closing handler cancels the close and hides the form
        /// instead, keeping the instance.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = System.Windows.Visibility.Visible;

            _frmLoc.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmLoc.txtma_ytcp.IsFocus = true;
            }), System.Windows.Threading.DispatcherPriority.Background, new object[] { });

            _frmLoc.Closing += (ss, ee) =>
            {
                // After the main grid has closed, closing goes ahead normally.
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = System.Windows.Visibility.Hidden;
            };
        }

        static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Acts only when F5 is held with no modifier keys, so Ctrl+F5 and similar are ignored.
            // Null arguments are fine because oBrowse_F5 does not use them.
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
            {
                oBrowse_F5(null, null);
            }
        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // Group and summary rows are skipped; only a data row supplies the keys.
                if (oBrowse.ActiveRecord == null ||
                    oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return;

                string ma_bpht = oBrowse.ActiveRecord.Cells["ma_bpht"].Value.ToString().Trim();
                string so_lsx = oBrowse.ActiveRecord.Cells["so_lsx"].Value.ToString().Trim();
                string ma_sp = oBrowse.ActiveRecord.Cells["ma_sp"].Value.ToString().Trim();
                string ma_dvcs = oBrowse.ActiveRecord.Cells["ma_dvcs"].Value.ToString().Trim();
                string tk_no = oBrowse.ActiveRecord.Cells["tk_no"].Value.ToString().Trim();
                string tk_co = oBrowse.ActiveRecord.Cells["tk_co"].Value.ToString().Trim();
                string tk_dd = oBrowse.ActiveRecord.Cells["tk_dd"].Value.ToString().Trim();

                // Runs as a stored procedure with named parameters, so their order does not
                // matter, unlike the positional EXEC in CallReport. Year and period come from the
                // last OK, not from the row.
                SqlCommand cmdd = new SqlCommand(strstore[1]);
                cmdd.CommandType = CommandType.StoredProcedure;
                cmdd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
                cmdd.Parameters.Add("@thang", SqlDbType.Int).Value = ky;
                cmdd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                cmdd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = so_lsx;
                cmdd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = ma_bpht;
                cmdd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = ma_sp;
                cmdd.Parameters.Add("@tk_no", SqlDbType.VarChar).Value = tk_no;
                cmdd.Parameters.Add("@tk_co", SqlDbType.VarChar).Value = tk_co;
                cmdd.Parameters.Add("@tk_dd", SqlDbType.VarChar).Value = tk_dd;
                // Copies table 0 so the detail grid holds its own table.
                DataTable tbl = SysObj.ExcuteReader(cmdd).Tables[0].Copy();

                var v = StartupBase.SysObj.GetOption("M_LAN").ToString() == "V"
                            ? CommandInfo["Vbrowse1"].ToString().Split('|')[1]
                            : CommandInfo["Ebrowse1"].ToString().Split('|')[1];

                FormBrowse BrwFrm1 = new FormBrowse(SysObj, tbl.DefaultView, v);
                BrwFrm1.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                // The title names the product, accounting department and order from the active
                // row, in the language chosen by M_LAN.
                BrwFrm1.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(String.Format(
                                                        (M_LAN.Equals("V")) 
                                                        ? "Chi tiết phát sinh của vật tư: {0}, bộ phận hạch toán: {1}, số lệnh sản xuất: {2}"
                                                        : "Details arising of the item: {0}, dept. code: {1}, manufactoring order: {2}", 
                                                    ma_sp, ma_bpht, so_lsx));
                BrwFrm1.frmBrw.LanguageID = "COSXLSX.BKTHCPHS_2";
                // Modal; the main grid takes input again once the detail grid closes.
                BrwFrm1.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Takes the code, unit, filter and style from the hidden form as they are now. Year
            // and period come from nam and ky, which change only when the form's OK is pressed.
            CallReport(false, _frmLoc.txtma_ytcp.Text.Trim(), _frmLoc.txtMa_dvcs.Text.Trim(), _frmLoc.getFilter(), bool.Parse(_frmLoc.cbMau_bc.Value.ToString()));
        }

        /// <summary>
        /// Returns the whole Vbrowse or Ebrowse string chosen by M_LAN ("V" or any other value) and
        /// mau_bc (0 gives …browse1, 1 gives …browse2). Any other mau_bc gives an empty string.
        /// </summary>
        private static String GetTableShow(int mau_bc, bool isDetail)
        {
            String v = string.Empty;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            v = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            v = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            v = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            v = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }

            return v;
        }

        /// <summary>
        /// Shuts the application down only when it is not hosted in a process named ZalnoVel.
        /// </summary>
        static void oBrowse_Esc(object sender, EventArgs e)
        {
            // Closes the main grid before deciding whether to shut down.
            oBrowse.frmBrw.Close();

            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }

        private static decimal DecimalTryParse(object value)
        {
            decimal iResult = 0;
            // TryParse sets iResult to 0 on failure, so null or non-numeric input such as "abc"
            // returns 0 instead of throwing.
            if (value != null) decimal.TryParse(value.ToString(), out iResult);
            return iResult;
        }
    }
}

/*
 * Runs a report screen: Run looks up the menu's command row and shows FrmFilter modally, and the
 * filter's OK calls CallReport with a where clause. CallReport executes the command row's stored
 * procedure and, on the first call, opens a FormBrowse grid over the result. In that grid F7
 * prints the selected row by hash_code, Ctrl+R reruns the last filter, and Ctrl+L brings the
 * filter back so its next OK refreshes the open grid. All of this runs on static fields shared
 * across calls, so Run must set CommandInfo and the first-load call must create the command
 * parameters before any reload.
 */
using System;
using System.Data;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System.Data.SqlClient;



namespace EldeLor09
{    
    public class StartUp : JalroTra.StartupBase
    {  
        /// <summary>
        /// Set by Run from Menu_Id; CallReport and GetTableShow read store_proc and the browse
        /// column lists from it, and if it is null Run skips the form entirely.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// Holds a copy of the latest tableDetail result, swapped out on each reload.
        /// </summary>
        public static DataSet dsEldeLor09 = new DataSet();
        /// <summary>
        /// Remembers the mau_bc of the last CallReport so a Ctrl+R reload keeps the same layout; it
        /// is -1 until the first call.
        /// </summary>
        static int KindStyleReport = -1;
        public static string TableList = "v_ctinhd";
        public static string Title = "";
        private static FrmFilter _Form;
        /// <summary>
        /// Becomes true only after the browse dialog returns; the Closing handler added on Ctrl+L
        /// reads it to decide between hiding and really closing the filter.
        /// </summary>
        private static bool browseClosed;
        private static FormBrowse oBrowse;
        private static SqlCommand cmd = new SqlCommand();
        private static DataSet dstmp = new DataSet();
        public override void Run()
        {
            Namespace = "EldeLor09";
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (CommandInfo != null)
            {
                Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                _Form = new FrmFilter ();
                browseClosed = false;
                _Form.Title = Title;
                
                _Form.ShowDialog();
            }
            // Ends the process here once the filter dialog is closed, so control never returns to
            // App's Shutdown call.
            Environment.Exit(0);
        }
        #region Local Method
        /// <summary>
        /// NewRow fills each column from its DefaultValue, so the one row added carries the four
        /// arguments; for example, tk "111" gives a row whose tk is "111".
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay, string tk, string ten_tk)
        {
            DataTable tableInfo = new DataTable();
            tableInfo.TableName = "tableInfo";

            DataColumn tmpCol = new DataColumn("ngay_ct1", typeof(System.DateTime));
            tmpCol.DefaultValue = tu_ngay;
            tableInfo.Columns.Add(tmpCol);

            tmpCol = new DataColumn("ngay_ct2", typeof(System.DateTime));
            tmpCol.DefaultValue = den_ngay;
            tableInfo.Columns.Add(tmpCol);

            tmpCol = new DataColumn("tk", typeof(string));
            tmpCol.DefaultValue = tk;
            tableInfo.Columns.Add(tmpCol);

            tmpCol = new DataColumn("ten_tk", typeof(string));
            tmpCol.DefaultValue = ten_tk;
            tableInfo.Columns.Add(tmpCol);

            DataRow dr = tableInfo.NewRow();
            tableInfo.Rows.Add(dr);

            return tableInfo;
        }
        
        /// <summary>
        /// First load queries, builds and shows the browse modally; a reload (isFirstLoad false)
        /// requeries and rebinds the already open grid.
        /// </summary>
        public static void CallReport(bool isFirstLoad, int mau_bc, string advance)
        {
            string store = CommandInfo["store_proc"].ToString();
            string tableShow = GetTableShow(mau_bc);

            KindStyleReport = mau_bc;
            #region Get other caption for remote table
            try
            {
                if (isFirstLoad)
                {
                    // Both the procedure name and the filter's where clause are sent as parameters
                    // of this one command text.
                    cmd.CommandText = "EXEC @store  @advance";
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store;

                    cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;
                   

                    // The returned DataSet also stays in dstmp, because the grid binds to its
                    // first table's view.
                    dstmp = SysObj.ExcuteReader(cmd);
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        dstmp.Tables[0].TableName = "tableDetail";
                        // A DataTable can belong to only one DataSet, and this one stays in dstmp
                        // to feed the grid, so dsEldeLor09 gets a copy.
                        dsEldeLor09.Tables.Add(dstmp.Tables["tableDetail"].Copy());

                        oBrowse = new FormBrowse(SysObj, dstmp.Tables[0].DefaultView, tableShow);
                        oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        // Ctrl+L uses the GridKeyUp_CTRL_R delegate type, which has the same
                        // signature.
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                        LorlaNor.PrintToolBar brwTool = oBrowse.frmBrw.ToolBar;
                        // The print button is relabelled only if the toolbar holds one under that
                        // name.
                        JalroTra.ToolBarButton btnPrint = (JalroTra.ToolBarButton)brwTool.FindName("btnPrint");
                        if (btnPrint != null)
                        {
                            btnPrint.Text = "Xác thực";
                            btnPrint.Text2 = "Confirm";
                        }
                        oBrowse.frmBrw.Title = Title;
                    }
                    
                }
                else
                { 
                    // A reload runs only if an earlier result set exists in dstmp.
                    if (dsEldeLor09 != null && dstmp != null)
                    {
                        cmd.Parameters["@store"].Value = store;

                        cmd.Parameters["@advance"].Value = advance;
                        if (dstmp.Tables.Contains("tableDetail"))
                            dstmp.Tables.Remove("tableDetail");

                        dstmp = SysObj.ExcuteReader(cmd);
                        if (dstmp != null && dstmp.Tables.Count > 0)
                        {
                            dstmp.Tables[0].TableName = "tableDetail";

                            // A DataSet rejects a second table with the same name, so the old
                            // tableDetail has to leave dsEldeLor09 before the fresh one is added.
                            dsEldeLor09.Tables.Remove("tableDetail");

                            dsEldeLor09.Tables.Add(dstmp.Tables["tableDetail"].Copy());

                            // Rebinding the data source refreshes the grid in place; the browse
                            // window stays open.
                            oBrowse.frmBrw.oBrowse.DataSource = dstmp.Tables[0].DefaultView;
                        }

                    }

                }

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "EldeLor09_1";
                    
                    // Blocks until the browse is closed; browseClosed is then set before
                    // _Form.Close, so the Closing handler lets the close through and Run's
                    // ShowDialog returns.
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _Form.Close();
                    
                }

            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            #endregion
        }
        /// <summary>
        /// Ctrl+L: clears isFirstLoad so the next OK reloads instead of opening a new browse, shows
        /// the filter, and focuses the start date at Background priority so the focus call runs
        /// after the window is laid out.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = System.Windows.Visibility.Visible;

            _Form.Dispatcher.BeginInvoke(
            new Action(() =>
            {
                _Form.txtngay_ct1.Focus();
            }),
                System.Windows.Threading.DispatcherPriority.Background);

            _Form.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                // While the browse is still open, closing the filter is cancelled and it is only
                // hidden, so the filter can be called up again.
                if (browseClosed) return;
                ee.Cancel = true;
                _Form.Visibility = System.Windows.Visibility.Hidden;
            };
        }
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reruns with the where clause saved on the filter and the last layout.
            CallReport(false, KindStyleReport, _Form.advance);
        }
        static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        private static void Print()
        {
            // Only a real data row (not a header or summary record) carries a DataRowView whose
            // hash_code can be passed to FindInhd.
            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null)
            {
                if (oBrowse.frmBrw.oBrowse.ActiveRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                {
                    var dataRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                    var drview = dataRecord.DataItem as System.Data.DataRowView;

                    SmReport.ReportLib.FindInhd(SysObj, drview["hash_code"].ToString(), true);
                    
                }
            }
        }

        /// <summary>
        /// Picks the browse column list by language and layout: M_LAN "V" uses Vbrowse1 or
        /// Vbrowse2, any other value uses Ebrowse1 or Ebrowse2; for example "E" with mau_bc 1 gives
        /// Ebrowse2, and a mau_bc other than 0 or 1 gives an empty string.
        /// </summary>
        private static string GetTableShow(int mau_bc)
        {
            string tableShow = string.Empty;

            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            tableShow = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            tableShow = CommandInfo["Vbrowse2"].ToString();
                            break;

                    }
                    break;

                default:

                    switch (mau_bc)
                    {
                        case 0:
                            tableShow = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            tableShow = CommandInfo["Ebrowse2"].ToString();
                            break;

                    }
                    break;
            }
            return tableShow;
        }

        #endregion
    }
}

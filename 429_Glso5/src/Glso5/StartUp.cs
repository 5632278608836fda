/*
 * Report flow for the program. Run reads system options and the menu command row, then shows
 * FrmFilter modally; submitting the filter calls CallReport, which runs the command's stored
 * procedure and shows the rows in a FormBrowse window. Static fields carry state across these
 * calls: the command row, the form, the browse window, the last layout index and dsGlso5, the data
 * set used for printing. In the browse window, CTRL_R reruns the query, CTRL_L reopens the filter
 * so its next submit refreshes the same browse, and F7 prints. Run ends the process with
 * Environment.Exit after the filter dialog returns, or at once when no command row is found.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using LorlaNor;
using LorlaNor.SM.FormBrowse;

using System.Windows;
using System.Windows.Threading;
using JalroTra;

using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

namespace Glso5
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Holds copies of the info table and the detail rows for printing. It is cleared and
        /// refilled on every refresh.
        /// </summary>
        public static DataSet dsGlso5 = new DataSet();
        public static DataRow CommandInfo;
        /// <summary>
        /// Layout index of the last report run, -1 before any run; CTRL_R and Print reuse it.
        /// </summary>
        private static int KindStyleReport = -1;
        /// <summary>
        /// View name handed to the filter form's search panel.
        /// </summary>
        public static string TableList = "v_Glso5";
        public static string Title = "";
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN, M_IP_TIEN_NT;
        public static string M_ma_nt0;
        private static FrmFilter _Form;
        private static FormBrowse oBrowse;
        private static DataSet dstmp = new DataSet();
        private static string strBrowse = string.Empty;
        public static string TKhoan = string.Empty;
        /// <summary>
        /// On first load, parameters are added to this initial instance. A refresh replaces it with
        /// a new command, so the parameter list starts empty each time.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();

        public override void Run()
        {
            Namespace = "Glso5";
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            // The system variable must hold a DateTime, since it is cast directly.
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            
			// Menu_Id is set by App before Run. A null result skips the form and goes straight to
			// exit.
			CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (CommandInfo != null)
			{
                Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString()); 
                // When the language is not "V", the title2 value replaces the first title.
                if (M_LAN != "V") Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString()); ;     
                // Keeps only the first comma-separated part of the parameter; for example,
                // "111,112" gives "111".
                TKhoan = CommandInfo["parameter"].ToString().Split(',')[0];
				_Form = new FrmFilter();
				SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                
				_Form.ShowDialog();
                              
			}
			
            Environment.Exit(0);
        }
        /// <summary>
        /// Builds a one-row table describing the filter. The two range dates become dd/MM/yyyy
        /// strings (day 5 of month 3 gives "05/03/" plus the year), while the opening date stays in
        /// a DateTime column.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay,object ngay_ms)            
        {
            DataTable tableInfo = new DataTable();
            tableInfo.TableName = "tableInfo";
            DataColumn dc = new DataColumn("ngay_ct1", System.Type.GetType("System.String"));
            dc.DefaultValue = ((DateTime)tu_ngay).ToString("dd/MM/yyyy");
            tableInfo.Columns.Add(dc);
            dc = new DataColumn("ngay_ct2", System.Type.GetType("System.String"));
            dc.DefaultValue = ((DateTime)den_ngay).ToString("dd/MM/yyyy");
            tableInfo.Columns.Add(dc);
            dc = new DataColumn("ngay_ms", System.Type.GetType("System.DateTime"));
            dc.DefaultValue = ngay_ms;
            tableInfo.Columns.Add(dc);
            //===========================================================
            DataRow tableRow = tableInfo.NewRow();
            // Every value is set as a column default before NewRow, so the single added row picks
            // them all up.
            tableInfo.Rows.Add(tableRow);
            return tableInfo;
        }

        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay,object ngay_ms,string condition,int mau_bc, string listtk_nv)
        {
            string store = CommandInfo["store_proc"].ToString();
            KindStyleReport = mau_bc;
            
            try
            {
                if (isFirstLoad)
                {
                    // Dates are sent as yyyyMMdd text, so day 5 of month 3 becomes the year
                    // followed by "0305".
                    cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2,@condition, @M_LAN,@tk_nv";
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = ((DateTime)tu_ngay).ToString("yyyyMMdd");
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = ((DateTime)den_ngay).ToString("yyyyMMdd");
                    cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;
                    cmd.Parameters.Add("@M_LAN", SqlDbType.Char).Value = M_LAN;
                    cmd.Parameters.Add("@tk_nv", SqlDbType.Char).Value = listtk_nv;
                    dstmp = SysObj.ExcuteReader(cmd);

                    // The first result table is expected to carry the StringBrowse row and the
                    // second the detail rows.
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        dstmp.Tables[0].TableName = "tbStringBrowse";
                        dstmp.Tables[1].TableName = "TbDetail";

                        // Copies are added because a DataTable can belong to only one DataSet at a
                        // time.
                        dsGlso5.Tables.Add(CreateTableInfo(tu_ngay, den_ngay,ngay_ms).Copy());
                        dsGlso5.Tables.Add(dstmp.Tables["TbDetail"].Copy());

                        string strBrowseTmp = dstmp.Tables[0].Rows[0]["StringBrowse"].ToString();
                        // StringBrowse holds several layouts separated by '|', and mau_bc picks
                        // one; "A|B" with mau_bc 1 gives "B".
                        strBrowse = strBrowseTmp.Split('|')[mau_bc];
                        oBrowse = new FormBrowse(SysObj, dstmp.Tables[1].DefaultView, strBrowse);
                        oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                        oBrowse.frmBrw.Title = Title;
                    }
                }
                else
                {
                    dstmp = new DataSet();
                    cmd = new SqlCommand(); 
                    cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2,@condition, @M_LAN,@tk_nv";
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = ((DateTime)tu_ngay).ToString("yyyyMMdd");
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = ((DateTime)den_ngay).ToString("yyyyMMdd");
                    cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;
                    cmd.Parameters.Add("@M_LAN", SqlDbType.Char).Value = M_LAN;
                    cmd.Parameters.Add("@tk_nv", SqlDbType.Char).Value = listtk_nv;
                    dstmp = SysObj.ExcuteReader(cmd);

                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        dstmp.Tables[0].TableName = "tbStringBrowse";
                        dstmp.Tables[1].TableName = "TbDetail";

                        string strBrowseTmp = dstmp.Tables[0].Rows[0]["StringBrowse"].ToString();
                        strBrowse = strBrowseTmp.Split('|')[mau_bc];

                        // Clearing first prevents a duplicate-name error when tables with the same
                        // names are added again.
                        dsGlso5.Tables.Clear();
                        dsGlso5.Tables.Add(CreateTableInfo(tu_ngay, den_ngay,ngay_ms).Copy());
                        dsGlso5.Tables.Add(dstmp.Tables["TbDetail"].Copy());

                        // A refresh rebuilds the grid's field layout from the newly chosen layout
                        // string and rebinds it to the new detail rows, reusing the open window.
                        oBrowse.BrowseFields = strBrowse;
                        oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                        oBrowse.frmBrw.oBrowse.FieldLayouts.Add(
                            SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, strBrowse, dstmp.Tables["TbDetail"]));
                      
                        oBrowse.frmBrw.oBrowse.DataSource = dstmp.Tables["TbDetail"].DefaultView;
                        oBrowse.SetActiveRecord();
                    }
                }
                // Only the first call opens the browse. Its ShowDialog blocks until the browse
                // closes, then the filter form is closed. Refresh calls come from keys pressed
                // inside that browse while it is still open.
                if (isFirstLoad)
                {
                    // Rows whose ftag is 1, 21 or 25 get a row colour from SetRowColorByTag.
                    oBrowse.SetRowColorByTag("ftag", "1");
                    oBrowse.SetRowColorByTag("ftag", "21");
                    oBrowse.SetRowColorByTag("ftag", "25");
                    oBrowse.frmBrw.LanguageID = "Glso5Browse";
                    oBrowse.frmBrw.ShowInTaskbar = true; 
                    oBrowse.ShowDialog();
                    _Form.Close();
                }
                
            }
            catch (Exception ex)
            {
                // Any exception from either branch, including the modal browse run, is logged here
                // instead of reaching the caller.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Reruns with the form's current values but the last layout index used, not the combo's
        /// current selection.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallReport(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.txtNgayMoSo.Value,
                             _Form.GetCondition(), KindStyleReport,_Form.txttk_no.Text);
        }

        /// <summary>
        /// Clearing isFirstLoad makes the form's next submit refresh the open browse instead of
        /// opening a new one.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            // Focus is set at Background priority so it runs after the form has become visible.
            _Form.Dispatcher.BeginInvoke(new Action(() =>
            {
                _Form.txtngay_ct1.Focus();
            }),
            DispatcherPriority.Background);
            // Closing is cancelled and the form is hidden, which keeps this instance alive for the
            // next CTRL_L.
            _Form.Closing += (ss,ee) =>
            {
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            };
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        /// <summary>
        /// Builds the report from the command's rep_file and the last layout index.
        /// SysFunc.DSCopyWithFilter is called with the browse grid and dsGlso5's tbDetail before
        /// the preview, and SysFunc.ResetFilter is called on the same table afterwards.
        /// </summary>
        private static void Print()
        {
            SmReport.ReportManager report = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGlso5, "tbDetail");
            report.Preview(dsGlso5);
            SysFunc.ResetFilter(ref dsGlso5, "tbDetail");
        }
        

    }
}

/*
 * Runs the report for one menu entry: Run reads options and the menu's command row, then shows
 * FrmFilter modally. FrmFilter's OK calls CallReport, which executes the menu's stored procedure
 * and, on the first load, opens a browse grid modally; when the browse closes, the filter form is
 * closed and Run returns. Inside the browse, F7 previews the report, Ctrl+R reruns the query with
 * the filter form's current values, and Ctrl+L reopens the filter form so its OK refreshes the
 * same browse. All state lives in static fields shared by these handlers.
 */
using System;
using SmErrorLib;
using LorlaNor;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using SmReport;

namespace TNCNBK2
{
    public class StartUp : StartupBase
    {
        #region Khai báo biến
        private static FrmFilter _Form;
        /// <summary>
        /// Set true once the first-load browse dialog returns. From then on, the Closing handler
        /// added by Ctrl+L lets the filter form really close instead of hiding.
        /// </summary>
        private static bool browseClosed;

        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        /// <summary>
        /// Latest stored-procedure result. Its first table feeds the browse and, through Print, the
        /// report detail.
        /// </summary>
        private static DataSet dstmp;
        public static DataRow CommandInfo;//Thong tin cau lenh

        /// <summary>
        /// Report data set holding the one-row tableInfo and, after F7, tableDetail. Each table is
        /// replaced rather than added a second time.
        /// </summary>
        public static DataSet dsTNCNBK2 = new DataSet();
        /// <summary>
        /// Holds -1 until the first CallReport; Ctrl+R reuses it to rerun with the same template.
        /// </summary>
        private static int KindStyleReport = -1;//Kieu in bao cao

        public static string Title = "";
        public static string TableList = "v_tncnbk2";
        /// <summary>
        /// One command object serves the whole session. The first load creates its parameters, and
        /// later refreshes only set their values by name.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN, M_IP_TIEN_NT, M_ma_nt0;

        #endregion Khai báo biến
        #region Run
        public static string sTitle = "";
        /// <summary>
        /// Hàm kích khởi tạo Run
        /// </summary>
        public override void Run()
        {
            Namespace = "TNCNBK2";
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();

            // The command row supplies the title, store_proc, rep_file and the browse layout
            // columns used below.
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id); //Lay thong tin ve menu

            #region Load Title language
            // title is used for Vietnamese ("V"); any other language replaces it with title2.
            sTitle = SysFunc.Cat_Dau(CommandInfo["title"].ToString());
            if (M_LAN != "V")
                sTitle = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());
            #endregion

            if (CommandInfo != null)
            {
                _Form = new FrmFilter();               
                browseClosed = false;
                SysFunc.LoadIcon(_Form);                
                _Form.Title = sTitle;
                // Blocks until the filter form closes, which happens after the first-load browse
                // ends.
                _Form.ShowDialog();
            }            
        }
        #endregion Run

        /// <summary>
        /// Khoi tao thong tin report
        /// </summary>
        /// <param name="nam">Năm</param>
        /// <param name="tu_thang">Từ tháng</param>
        /// <param name="den_thang">Đến tháng</param>
        /// <returns></returns>
        public static DataTable CreateTableInfo(object nam, object tu_thang, object den_thang)
        {
            // The single row takes its values from the column defaults, so the defaults must be
            // set before NewRow. Months are padded to two characters, so 3 gives "03" and 12 stays
            // "12"; the year is not padded.
            DataTable dt = new DataTable();

            dt.TableName = "tableInfo";

            #region Format tableInfo
            DataColumn cl = new DataColumn("nam", typeof(string));
            cl.DefaultValue = nam;
            dt.Columns.Add(cl);

            cl = new DataColumn("tu_thang", typeof(string));
            cl.DefaultValue = (tu_thang.ToString().Trim().Length == 1 ? "0" : "") + tu_thang.ToString();
            dt.Columns.Add(cl);

            cl = new DataColumn("den_thang", typeof(string));
            cl.DefaultValue = (den_thang.ToString().Trim().Length == 1 ? "0" : "") + den_thang.ToString();
            dt.Columns.Add(cl);
            #endregion Format tableInfo

            DataRow drDong = dt.NewRow();
            dt.Rows.Add(drDong);

            return dt;
        }
        /// <summary>
        /// Goi store lay du lieu in bao cao
        /// </summary>
        public static void CallReport(bool isFirstLoad, object nam, object tu_thang, object den_thang, string condition, int mau_bc)
        {

            //Store id
            string store = CommandInfo["store_proc"].ToString();
            // Resolves the browse layout for this template and remembers the template so Ctrl+R
            // can rerun with it.
            string tableToShow = GetTableShow(mau_bc);
            KindStyleReport = mau_bc;
          
            try
            {
                if (isFirstLoad)
                {
                    // @store holds the procedure name, and a T-SQL EXEC given a variable runs the
                    // module that the variable names.
                    cmd.CommandText = "EXEC @store @nam, @tu, @den, @condition";
                    // A second run in the same session finds the first run's parameters and
                    // tableInfo still here.
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store;
                    cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
                    cmd.Parameters.Add("@tu", SqlDbType.Int).Value = tu_thang;
                    cmd.Parameters.Add("@den", SqlDbType.Int).Value = den_thang;
                    cmd.Parameters.Add("@condition", SqlDbType.NVarChar).Value = condition;
                    dstmp = SysObj.ExcuteReader(cmd);
                 
                    // tableInfo is replaced and the browse is built only when the query returned
                    // at least one table.
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        if (dsTNCNBK2.Tables["tableInfo"] != null)
                            dsTNCNBK2.Tables.Remove("tableInfo");
                        dsTNCNBK2.Tables.Add(CreateTableInfo(nam, tu_thang, den_thang).Copy());

                        //Hien thi goi browse
                        oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dstmp.Tables[0].DefaultView, tableToShow);
                        // F7 prints, Ctrl+R reruns with the filter values, and Ctrl+L reopens the
                        // filter form.
                        oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = LabelClickAction.Nothing;
                        oBrowse.frmBrw.Title = sTitle;

                        // To mau cho grid/browse
                        oBrowse.SetRowColorByTag("tag", "0");
                    }
                }
                else
                {
                    // Refresh mode depends on an earlier first load; without its results the call
                    // returns silently.
                    if (dsTNCNBK2 == null || dstmp == null)
                        return;

                    cmd.Parameters["@store"].Value = store;
                    cmd.Parameters["@nam"].Value = nam;
                    cmd.Parameters["@tu"].Value = tu_thang;
                    cmd.Parameters["@den"].Value = den_thang;
                    cmd.Parameters["@condition"].Value = condition;
                    // The old result table is dropped before the query, and the grid is then
                    // rebound to the new first table.
                    dstmp.Tables.Remove(dstmp.Tables[0]);
                    dstmp = SysObj.ExcuteReader(cmd);

                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        oBrowse.frmBrw.oBrowse.DataSource = dstmp.Tables[0].DefaultView;
                        // Old summary definitions are cleared and rebuilt so the totals reflect
                        // the new rows.
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                        oBrowse.SetActiveRecord();

                        if (dsTNCNBK2.Tables["tableInfo"] != null)
                            dsTNCNBK2.Tables.Remove("tableInfo");
                        dsTNCNBK2.Tables.Add(CreateTableInfo(nam, tu_thang, den_thang).Copy());
                    }
                }

                // Only the first load shows the browse. After it closes, browseClosed is set
                // before _Form.Close so any Ctrl+L Closing handler allows the close, which ends
                // Run's ShowDialog.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "TNCNBK2Browse";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _Form.Close();
                }

            }
            catch (Exception ex)
            {
                // Any failure in querying or building the browse is logged and not rethrown.
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Switches the filter form to refresh mode and shows it. Focus is queued at Background
        /// priority so it is set after the form has become visible. The Closing handler turns
        /// closes into hides while the browse is open, so the same form can serve another refresh.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            _Form.Dispatcher.BeginInvoke(new Action(() => { _Form.txtYear1.Focus(); }),
           System.Windows.Threading.DispatcherPriority.Background);
            _Form.Closing += new System.ComponentModel.CancelEventHandler((ss, ee) => { if (browseClosed) return; ee.Cancel = true; _Form.Visibility = Visibility.Hidden; });
        }
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reads the filter form's current controls, even while the form is hidden, and reuses
            // the template from the last run.
            CallReport(false, _Form.txtYear1.nValue, _Form.txtPeriod1.nValue, _Form.txtPeriod2.nValue, _Form.GetStringCondition(), KindStyleReport);
        }
        static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }
        /// <summary>
        /// The grid and dstmp are handed to SysFunc.DSCopyWithFilter before dstmp's first table is
        /// copied, renamed tableDetail and put in place of any earlier one. The preview therefore
        /// gets dsTNCNBK2 holding tableInfo and tableDetail, and ResetFilter runs on tableDetail
        /// afterwards.
        /// </summary>
        private static void Print()
        {
            ReportManager rpt = null;            
            rpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());

            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dstmp, 0);

            if (dsTNCNBK2.Tables["tableDetail"] != null)
                dsTNCNBK2.Tables.Remove("tableDetail");
            DataTable tmp = dstmp.Tables[0].Copy();
            tmp.TableName = "tableDetail";
            dsTNCNBK2.Tables.Add(tmp.DefaultView.ToTable().Copy());
            rpt.Preview(dsTNCNBK2);
            SysFunc.ResetFilter(ref dsTNCNBK2, "tableDetail");
        }

        /// <summary>
        /// Kiem tra mau bao cao
        /// </summary>
        /// <param name="mau_bc">Giá trị cần kiểm tra</param>
        /// <returns></returns>
        private static string GetTableShow(int mau_bc)
        {
            // Picks the Vbrowse or Ebrowse column by language and 1 or 2 by template, keeping only
            // the text before the first '|', so "a|b" gives "a". Any template other than 0 or 1
            // returns an empty string.
            string result = string.Empty;

            string val = string.Empty;
            switch (M_LAN)
            {
                case "V":
                    {
                        switch (mau_bc)
                        {
                            case 0: val = CommandInfo["Vbrowse1"].ToString().Split('|')[0];
                                break;
                            case 1: val = CommandInfo["Vbrowse2"].ToString().Split('|')[0];
                                break;
                        }
                    }
                    break;
                default:
                    {
                        switch (mau_bc)
                        {
                            case 0: val = CommandInfo["Ebrowse1"].ToString().Split('|')[0];
                                break;
                            case 1: val = CommandInfo["Ebrowse2"].ToString().Split('|')[0];
                                break;
                        }
                    }
                    break;
            }
            result = val;

            return result;
        }

        /// <summary>
        /// Returns 0 for null or for text decimal.TryParse rejects, so "abc" gives 0.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal result = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out result);
            return result;
        }
    }
}

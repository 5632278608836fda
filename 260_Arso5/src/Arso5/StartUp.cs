/*
 * Runs a receivable detail report for one account and customer over a date range. Run reads the
 * system options and the menu's command row, then shows the filter dialog. CallReport runs the
 * command's stored procedure, renames and copies its two result sets into the shared dsARSO5
 * together with a one-row parameter table, and opens a browse grid on the first load or rebinds
 * that grid on later loads. In both cases it then adds opening, period and closing summary lines.
 * Key handlers on the grid rerun the report (Ctrl+R), bring the filter form back (Ctrl+L) or
 * preview the printed report with running balances (F7). All of them depend on the static state
 * that a first-load call to CallReport sets up.
 */
using System;
using System.Linq;
using JalroTra;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;
using System.Windows;
using Arso5.Properties;
using SmErrorLib;
using Infragistics.Windows.Controls;
using LorlaNor;

namespace Arso5
{
    /// <summary>
    /// Every member is static, so the grid's key handlers share the same dataset, grid, filter form
    /// and report template with CallReport across repeated loads.
    /// </summary>
    public class StartUp : StartupBase
    {
        #region Biến toàn cục
        /// <summary>
        /// Report dataset passed to the preview. A first load fills it in this order:
        /// tabledk_tk_ck, then tableDetail, then tableInfo. Each first load replaces the whole
        /// dataset.
        /// </summary>
        public static DataSet dsARSO5 = new DataSet();

        /// <summary>
        /// Row for Menu_Id that supplies the title columns, store_proc, rep_file and the browse
        /// layout columns. When it is null, Run shows nothing.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// Template index from the last CallReport. It stays -1 until then, and Ctrl+R and F7 reuse
        /// it.
        /// </summary>
        static int KindStyleReport = -1;
        /// <summary>
        /// Name of the table that F7 fills with running balances before the preview.
        /// </summary>
        public static string TableList = "v_ARSO5";
        public static string Title = "";
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Numeric format strings for local and foreign amounts, plus the base currency code.
        /// </summary>
        public static string M_IP_TIEN, M_IP_TIEN_NT, M_ma_nt0;
        static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Holds the latest procedure result. After a refresh, the grid shows this object's
        /// tableDetail, not the table inside dsARSO5.
        /// </summary>
        static DataSet dstmp = new DataSet();
        private static FrmFilter _Form;
        /// <summary>
        /// Stays false while the browse dialog is open, so the Closing handler added by Ctrl+L
        /// hides the filter form instead of closing it.
        /// </summary>
        private static bool browseClosed;
        /// <summary>
        /// Created only on a first load. Later loads and the key handlers reuse it.
        /// </summary>
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        #endregion
        #region Run
        public override void Run()
        {
            Arso5.StartUp.Namespace = "Arso5";

            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            // The first-period date comes from the system variable M_NGAY_KY1, not from an option.
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (CommandInfo != null)
            {
                // When M_LAN is "V" the title comes from column bar, otherwise from bar2, and in
                // both cases it passes through Cat_Dau.
                Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo[((M_LAN.Equals("V")) ? "bar" : "bar2")].ToString());
                _Form = new FrmFilter();
                // Reset before the modal dialog so that a Closing handler attached during this run
                // starts out hiding the form.
                browseClosed = false;
                SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                // Blocks until the filter form closes. On a first load that happens after the
                // browse dialog returns.
                _Form.ShowDialog();
            }
        }
        #endregion
        #region CreateTableInfo
        /// <summary>
        /// Builds a one-row table of the report parameters. Each value is set as a column default,
        /// so the single row added at the end picks up all of them.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay, string tk, string ten_tk, string ten_tk2, string ma_kh, string ten_kh, string ten_kh2, string ma_nt,object ngay_ms)
        {
            DataTable oTable = new DataTable();
            oTable.TableName = "tableInfo";

            // Each column's type is resolved by name. The DateTime columns take tu_ngay, den_ngay
            // and ngay_ms as defaults, so those arguments must be dates.
            DataColumn oColumn = new DataColumn("M_ma_nt0", System.Type.GetType("System.String"));
            oColumn.DefaultValue = M_ma_nt0;
            oTable.Columns.Add(oColumn);

            oColumn = new DataColumn("M_IP_TIEN", System.Type.GetType("System.String"));
            oColumn.DefaultValue = M_IP_TIEN;
            oTable.Columns.Add(oColumn);

            oColumn = new DataColumn("M_IP_TIEN_NT", System.Type.GetType("System.String"));
            oColumn.DefaultValue = M_IP_TIEN_NT;
            oTable.Columns.Add(oColumn);


            oColumn = new DataColumn("ngay_ct1", System.Type.GetType("System.DateTime"));
            oColumn.DefaultValue = tu_ngay;
            oTable.Columns.Add(oColumn);
            oColumn = new DataColumn("ngay_ct2", System.Type.GetType("System.DateTime"));
            oColumn.DefaultValue = den_ngay;
            oTable.Columns.Add(oColumn);
            oColumn = new DataColumn("tk", System.Type.GetType("System.String"));
            oColumn.DefaultValue = tk;
            oTable.Columns.Add(oColumn);
            oColumn = new DataColumn("ten_tk", System.Type.GetType("System.String"));
            oColumn.DefaultValue = ten_tk;
            oTable.Columns.Add(oColumn);
            oColumn = new DataColumn("ten_tk2", System.Type.GetType("System.String"));
            oColumn.DefaultValue = ten_tk2;
            oTable.Columns.Add(oColumn);
            oColumn = new DataColumn("ma_kh", System.Type.GetType("System.String"));
            oColumn.DefaultValue = ma_kh;
            oTable.Columns.Add(oColumn);
            oColumn = new DataColumn("ten_kh", System.Type.GetType("System.String"));
            oColumn.DefaultValue = ten_kh;
            oTable.Columns.Add(oColumn);
            oColumn = new DataColumn("ten_kh2", System.Type.GetType("System.String"));
            oColumn.DefaultValue = ten_kh2;
            oTable.Columns.Add(oColumn);
            oColumn = new DataColumn("ma_nt", System.Type.GetType("System.String"));
            oColumn.DefaultValue = ma_nt;
            oTable.Columns.Add(oColumn);

            oColumn = new DataColumn("ngay_ms", System.Type.GetType("System.DateTime"));
            oColumn.DefaultValue = ngay_ms;
            oTable.Columns.Add(oColumn);

            // NewRow fills every column from its DefaultValue. Adding the row is what makes the
            // values visible to the report.
            DataRow oRow = oTable.NewRow();
            oTable.Rows.Add(oRow);

            return oTable;
        }
        #endregion
        #region CallReport
        /// <summary>
        /// The isFirstLoad flag picks the path: true builds the dataset and opens the browse dialog
        /// modally, false refreshes the already-open grid in place.
        /// </summary>
        public static void CallReport(bool isFirstLoad, string tk, string ma_nt, string ten_tk, string ten_tk2, string ma_kh, string ten_kh, string ten_kh2, object tu_ngay, object den_ngay, object ngay_ms, int mau_bc, object gop_tk,string ma_dvcs)
        {
            string store = CommandInfo["store_proc"].ToString();

            // The layout is looked up here, but only the first-load branch uses it to build the
            // grid.
            string tableShow = GetTableShow(mau_bc);

            KindStyleReport = mau_bc;
            try
            {
                if (isFirstLoad)//Load lần đầu
                {
                    // Fresh objects here drop every table from any earlier report.
                    cmd = new SqlCommand();
                    dsARSO5 = new DataSet();
                    // T-SQL EXEC with a variable runs the procedure whose name that variable
                    // holds. The arguments go by position: tk, ma_kh, ngay_ct1, ngay_ct2, gop_tk,
                    // ma_dvcs.
                    cmd.CommandText = "EXEC @store @tk, " +
                            "@ma_kh, @ngay_ct1, @ngay_ct2, @gop_tk,@ma_dvcs";
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store;
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = ma_kh;
                    // These casts throw if the filter dates are not DateTime values. The outer
                    // catch then logs the error.
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = (DateTime)tu_ngay;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = (DateTime)den_ngay;
                    // Ctrl+R passes gop_tk as a string, which the provider has to convert for the
                    // Int parameter.
                    cmd.Parameters.Add("@gop_tk", SqlDbType.Int).Value = gop_tk;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;

                    dstmp = SysObj.ExcuteReader(cmd);

                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        // The first result set is the detail lines. The second is one row of
                        // opening, period and closing totals.
                        dstmp.Tables[0].TableName = "tableDetail";
                        dstmp.Tables[1].TableName = "tabledk_tk_ck";

                        // Copy is needed because a DataTable can belong to only one DataSet, and
                        // dstmp still owns the originals.
                        dsARSO5.Tables.Add(dstmp.Tables[1].Copy());
                        dsARSO5.Tables.Add(dstmp.Tables[0].Copy());
                        dsARSO5.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ten_tk2, ma_kh, ten_kh, ten_kh2, ma_nt, ngay_ms).Copy());

                        // The grid is bound to the view of dstmp's detail table, while dsARSO5
                        // holds an independent copy.
                        oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dstmp.Tables["tableDetail"].DefaultView, tableShow);
                        oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        // For example, Title "AR detail" with tk " 131 " gives "AR detail: Tk
                        // 131". A customer code then adds ", Customer KH01", or ", Khach hang
                        // KH01" in Vietnamese.
                        oBrowse.frmBrw.Title = Title + ": Tk " + tk.Trim();
                        if (ma_kh != "")
                            oBrowse.frmBrw.Title += (M_LAN.Equals("V") ? ", Khach hang " : ", Customer ") + ma_kh;
                        if (ten_kh != "" && M_LAN.Equals("V"))
                            oBrowse.frmBrw.Title += " - " + SysFunc.Cat_Dau(ten_kh);
                        if (ten_kh2 != "" && !M_LAN.Equals("V"))
                            oBrowse.frmBrw.Title += " - " + SysFunc.Cat_Dau(ten_kh2);
                    }
                }
                else//Load lần sau
                {
                    // The refresh path keeps the dsARSO5 table objects and the existing grid, and
                    // replaces only their contents.
                    dstmp = new DataSet();
                    cmd = new SqlCommand();
                    cmd.CommandText = "EXEC @store @tk, " +
                            "@ma_kh, @ngay_ct1, @ngay_ct2, @gop_tk,@ma_dvcs";
                    
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store;
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = ma_kh;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = (DateTime)tu_ngay;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = (DateTime)den_ngay;
                    cmd.Parameters.Add("@gop_tk", SqlDbType.Int).Value = gop_tk;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;

                    dstmp = SysObj.ExcuteReader(cmd);

                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        dstmp.Tables[0].TableName = "tableDetail";
                        dstmp.Tables[1].TableName = "tabledk_tk_ck";

                        // Rows are cleared before the merge because Merge adds to what is already
                        // there. Without the clear, each Ctrl+R would stack the new rows under the
                        // old ones.
                        dsARSO5.Tables["tableDetail"].Rows.Clear();
                        dsARSO5.Tables["tabledk_tk_ck"].Rows.Clear();

                        dsARSO5.Tables["tableDetail"].Merge(dstmp.Tables["tableDetail"]);
                        dsARSO5.Tables["tabledk_tk_ck"].Merge(dstmp.Tables["tabledk_tk_ck"]);
                        // tableInfo has no rows to refresh, so it is removed and rebuilt from the
                        // new filter values.
                        dsARSO5.Tables.Remove("tableInfo");
                        dsARSO5.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ten_tk2, ma_kh, ten_kh, ten_kh2, ma_nt, ngay_ms).Copy());

                        oBrowse.frmBrw.oBrowse.DataSource = dstmp.Tables["tableDetail"].DefaultView;
                        // Old summary definitions are cleared before UpdateSumaryFields, so sums
                        // are built only for the new data source.
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                        oBrowse.SetActiveRecord();
                        // On a refresh the title shows only the account, with no customer suffix.
                        oBrowse.frmBrw.Title = Title + ": Tk " + tk.Trim();
                    }

                }

                // Generic labels are used when the balances do not clearly fall on one side or
                // when there is no totals row.
                string dk_title = (M_LAN.Equals("V")) ? "Số dư đầu kỳ:" : "Openning balance:";
                string ps = (M_LAN.Equals("V")) ? "Tổng phát sinh trong kỳ:" : "Total arising mount:";
                string ck_title = (M_LAN.Equals("V")) ? "Số dư cuối kỳ:" : "Closing balance:";

                //Số dư đầu kỳ -> Số dư được Ctp hiển thị ngoài form AR Chi tiết
                if (dstmp.Tables[1].Rows.Count > 0)
                {
                    // A DBNull value turns into an empty string, which parses to 0.
                    decimal no_dk = DecimalTryParse(dstmp.Tables[1].Rows[0]["no_dk"]);
                    decimal co_dk = DecimalTryParse(dstmp.Tables[1].Rows[0]["co_dk"]);
                    decimal no_dk_nt = DecimalTryParse(dstmp.Tables[1].Rows[0]["no_dk_nt"]);
                    decimal co_dk_nt = DecimalTryParse(dstmp.Tables[1].Rows[0]["co_dk_nt"]);

                    // The debit test runs first. With no_dk=500 and co_dk=0 the label says debit.
                    // When both sides are non-zero, or all four values are 0, the generic label
                    // stays.
                    if ((no_dk != 0 && co_dk == 0) || (no_dk_nt != 0 && co_dk_nt == 0))
                       dk_title = (M_LAN.Equals("V")) ? "Số dư nợ đầu kỳ:" : "Opening debit balance:";
                    else if ((no_dk == 0 && co_dk != 0) || (no_dk_nt == 0 && co_dk_nt != 0))
                        dk_title = (M_LAN.Equals("V")) ? "Số dư có đầu kỳ:" : "Opening credit balance:";
                    
                    decimal no_ck = DecimalTryParse(dstmp.Tables[1].Rows[0]["no_ck"]);
                    decimal co_ck = DecimalTryParse(dstmp.Tables[1].Rows[0]["co_ck"]);
                    decimal no_ck_nt = DecimalTryParse(dstmp.Tables[1].Rows[0]["no_ck_nt"]);
                    decimal co_ck_nt = DecimalTryParse(dstmp.Tables[1].Rows[0]["co_ck_nt"]);

                    if ((no_ck != 0 && co_ck == 0) || (no_ck_nt != 0 && co_ck_nt == 0))
                        ck_title = (M_LAN.Equals("V")) ? "Số dư nợ cuối kỳ:" : "Closing debit balance:";
                    else if ((no_ck == 0 && co_ck != 0) || (no_ck_nt == 0 && co_ck_nt != 0))
                        ck_title = (M_LAN.Equals("V")) ? "Số dư có cuối kỳ:" : "Closing credit balance:";
                    
                    decimal ps_no = DecimalTryParse(dstmp.Tables[1].Rows[0]["ps_no"]);
                    decimal ps_co = DecimalTryParse(dstmp.Tables[1].Rows[0]["ps_co"]);
                    decimal ps_no_nt = DecimalTryParse(dstmp.Tables[1].Rows[0]["ps_no_nt"]);
                    decimal ps_co_nt = DecimalTryParse(dstmp.Tables[1].Rows[0]["ps_co_nt"]);

                    // The three summary lines are added in the order opening, period, closing.
                    // Each puts its label in dien_giai and its amounts in the ps_* columns,
                    // formatted with M_IP_TIEN for local amounts and M_IP_TIEN_NT for foreign
                    // ones.
                    oBrowse.AddValueSummary(new string[] { 
                                   "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt"},//Giá trị cần lọc ra
                                    new string[] {  
                                    dk_title,//Tên label
                                    no_dk.ToString(M_IP_TIEN), //Giá trị
                                    co_dk.ToString(M_IP_TIEN),//Giá trị
                                    no_dk_nt.ToString(M_IP_TIEN_NT),//Giá trị
                                    co_dk_nt.ToString(M_IP_TIEN_NT)//Giá trị
                                    });
                    oBrowse.AddValueSummary(new string[] { 
                                   "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt"},//Giá trị cần lọc ra
                                    new string[] {  
                                    ps,//Tên label
                                    ps_no.ToString(M_IP_TIEN), //Giá trị
                                    ps_co.ToString(M_IP_TIEN),//Giá trị
                                    ps_no_nt.ToString(M_IP_TIEN_NT),//Giá trị
                                    ps_co_nt.ToString(M_IP_TIEN_NT)//Giá trị
                                    });
                    oBrowse.AddValueSummary(new string[] { 
                                   "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt"},//Giá trị cần lọc ra
                                    new string[] {  
                                    ck_title,//Tên label
                                    no_ck.ToString(M_IP_TIEN), //Giá trị
                                    co_ck.ToString(M_IP_TIEN),//Giá trị
                                    no_ck_nt.ToString(M_IP_TIEN_NT),//Giá trị
                                    co_ck_nt.ToString(M_IP_TIEN_NT)//Giá trị
                                    });
                }
                //Trường hợp mã hạch toán có trong master master mà không có bút toán ->  Hiển thị số tiền = 0
                else
                {

                    // With no totals row, the three lines carry labels only and no amounts.
                    oBrowse.AddValueSummary(new string[] { 
                                   "dien_giai"},//Giá trị cần lọc ra
                                    new string[] {  
                                    dk_title//Tên label
                                    });
                    oBrowse.AddValueSummary(new string[] { 
                                   "dien_giai"},//Giá trị cần lọc ra
                                    new string[] {  
                                    ps//Tên label
                                    });
                    oBrowse.AddValueSummary(new string[] { 
                                   "dien_giai"},//Giá trị cần lọc ra
                                    new string[] {  
                                    ck_title//Tên label
                                    });
                }

                // Only the first load shows the browse dialog. Later loads update the dialog that
                // is already open.
                if (isFirstLoad)
                {
                    //add LanguageID 
                    ((JalroTra.Form)oBrowse.frmBrw).LanguageID = "Arso5_1";
                    oBrowse.ShowDialog();
                    // This is set before _Form.Close so that any Closing handler from Ctrl+L lets
                    // the filter form really close.
                    browseClosed = true;
                    _Form.Close();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a bad cast or a missing table, is logged and not
                // rethrown.
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion
        #region Các sự kiện xử lý Form BrowseReportAR
        /// <summary>
        /// Reruns the report using whatever the filter form holds right now. Customer names come
        /// from the lookup's RowResult, or stay empty when nothing was picked.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            //Load lần sau
            string ten_kh = ""; string ten_kh2 = "";
            if (_Form.txtma_kh.RowResult != null)
            {
                ten_kh = _Form.txtma_kh.RowResult["ten_kh"].ToString();
                ten_kh2 = _Form.txtma_kh.RowResult["ten_kh2"].ToString();
            }

            // KindStyleReport keeps the template from the last call, so a refresh never switches
            // layouts.
            CallReport(false, 
                    _Form.txttk.Text,
                    _Form.ma_nt,
                    _Form.ten_tk, _Form.ten_tk2,
                    _Form.txtma_kh.Text, ten_kh, ten_kh2,
                    _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.txtngay_ms.Value,
                    KindStyleReport,
                    _Form.cbGop_tk.Value.ToString(),_Form.txtMaDVCS.Text);
        }
        /// <summary>
        /// Shows the hidden filter form again for a new set of parameters, marking the next run as
        /// not a first load.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            // Background priority delays the focus change until the form is visible and laid out.
            _Form.Dispatcher.BeginInvoke((Action)delegate()
            {
                _Form.txttk.IsFocus = true;
            }, System.Windows.Threading.DispatcherPriority.Background);

            // Each Ctrl+L press attaches one more handler, and they all act the same way. While
            // the browse is open, closing the form only hides it.
            _Form.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            };
        }
        /// <summary>
        /// Fills TableList with running balances and opens the print preview with the template from
        /// the last load.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager oReport = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            // The loop below needs TableList to exist in dsARSO5 with decimal idu_* and ps_*
            // columns.
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsARSO5, TableList);
            //Thêm phần tính toán số dư đầu cuối cho ctp ArSo5
            if (!dsARSO5.Tables[TableList].Columns.Contains("pageIndex"))
                dsARSO5.Tables[TableList].Columns.Add("pageIndex");

            //Tính số dư cuối cho ctp            
            for (int i = 0; i < dsARSO5.Tables[StartUp.TableList].Rows.Count; i++)
            {
                // Each row's idu value is the sum of the ps amounts of all rows before it. For
                // example, ps_no of 100, 200 and 50 gives idu_no of 0, 100 and 300.
                if (i == 0)//Số dư đầu kỳ
                {
                    dsARSO5.Tables[StartUp.TableList].Rows[i]["idu_no"] = 0;
                    dsARSO5.Tables[StartUp.TableList].Rows[i]["idu_co"] = 0;

                    dsARSO5.Tables[StartUp.TableList].Rows[i]["idu_no_nt"] = 0;
                    dsARSO5.Tables[StartUp.TableList].Rows[i]["idu_co_nt"] = 0;
                }
                else
                {
                    // The direct decimal casts throw on DBNull. Rows are processed top to bottom
                    // because each row uses the value just computed for the row before it.
                    dsARSO5.Tables[StartUp.TableList].Rows[i]["idu_no"] = (decimal)dsARSO5.Tables[StartUp.TableList].Rows[i - 1]["idu_no"] + (decimal)dsARSO5.Tables[StartUp.TableList].Rows[i - 1]["ps_no"];
                    dsARSO5.Tables[StartUp.TableList].Rows[i]["idu_co"] = (decimal)dsARSO5.Tables[StartUp.TableList].Rows[i - 1]["idu_co"] + (decimal)dsARSO5.Tables[StartUp.TableList].Rows[i - 1]["ps_co"];

                    dsARSO5.Tables[StartUp.TableList].Rows[i]["idu_no_nt"] = (decimal)dsARSO5.Tables[StartUp.TableList].Rows[i - 1]["idu_no_nt"] + (decimal)dsARSO5.Tables[StartUp.TableList].Rows[i - 1]["ps_no_nt"];
                    dsARSO5.Tables[StartUp.TableList].Rows[i]["idu_co_nt"] = (decimal)dsARSO5.Tables[StartUp.TableList].Rows[i - 1]["idu_co_nt"] + (decimal)dsARSO5.Tables[StartUp.TableList].Rows[i - 1]["ps_co_nt"];


                }
            }

            oReport.Preview(dsARSO5);
            // Called after the preview, with the same table name that DSCopyWithFilter used.
            LorlaNor.SysFunc.ResetFilter(ref dsARSO5, TableList);
        }
        #endregion
        #region Hàm xư lý thêm
        //Hàm lấy form hiển thị phù hợp với loại bào cáo EN/VN
        static string GetTableShow(int mau_bc)
        {
            // M_LAN "V" selects the Vbrowse columns and any other value selects Ebrowse. A mau_bc
            // other than 0 or 1 returns an empty string.
            string tableShow = String.Empty;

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

        /// <summary>
        /// Returns 0 for null, DBNull or text that will not parse. Parsing uses the current
        /// culture's number format.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal val =0;
            if(value!=null)
                decimal.TryParse(value.ToString(),out val);
            return val;
        }


        #endregion
    }
}

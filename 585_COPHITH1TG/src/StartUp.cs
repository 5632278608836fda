/*
 * Drives one grid report. Run loads shared options and the menu's command row, then shows the
 * filter form FrmLoc modally. CallGridReport with isFirstLoad true runs the stored procedure named
 * in that row, uses the first result table for the column pattern and the second for the rows, and
 * opens a FormBrowse grid. Later calls, made by the grid's CTRL_R handler, reuse the same
 * SqlCommand and grid and rebuild the layout in place. CTRL_L shows the filter form again and F7
 * previews a printed report. All of this state lives in static fields shared by these calls and
 * handlers.
 */
using System;
using System.Linq;
using JalroTra;
using System.Data.SqlClient;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using LorlaNor;
using SmErrorLib;
using LorlaNor.SM.FormBrowse;
using Infragistics.Windows.DataPresenter;
using SmReport;

namespace COPHITH1_TG
{
    /// <summary>
    /// Inherits SysObj, Menu_Id, M_LAN and Namespace from StartupBase. Every member here is static,
    /// so the filter form, the grid handlers and CallGridReport all share one report state.
    /// </summary>
    class StartUp : StartupBase
    {
        //talbe dc sử dung
        public static DataSet dsReport= new DataSet();
        /// <summary>
        /// Group list of the last call. It is also matched against the unit, department and account
        /// columns to decide which of them stay visible.
        /// </summary>
        static string g_group = string.Empty;
        public static string tableList = "ct00";
        /// <summary>
        /// One command object serves every run. The first load adds the ten parameters and later
        /// loads only overwrite their values, so a first load must come before any refresh.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// oBrowse is the grid window created on the first load and reused by every refresh.
        /// </summary>
        public static FormBrowse oBrowse = null, oBrowse_ct = null;
        public static int kindStyleReport = -1;
        // là những giá trị sử dụng chung khi tạo báo cáo
        public static FrmLoc _frmLoc;
        /// <summary>
        /// False from Run until the grid dialog returns. The Closing handlers added by CTRL_L read
        /// it to decide whether to cancel a close.
        /// </summary>
        private static bool browseClosed;
        /// <summary>
        /// Menu command row from SysFunc.GetCommandInfo. Its bar and bar2 give the titles,
        /// store_proc the procedure name and rep_file the printed report.
        /// </summary>
        public static DataRow commandInfo;
        /// <summary>
        /// Account name appended to the title_TK column built by CreateTableInfo.
        /// </summary>
        public static string Ten_tk = "";
        public static int NoCo = 0;//check tk có or nợ
        /// <summary>
        /// CreateTableInfo fills these two titles with "start - end" text in dd/MM/yyyy form.
        /// </summary>
        public static string title_ky1 = "";
        public static string title_ky2 = "";
        /// <summary>
        /// không sử dụng
        /// </summary>
        public static DateTime M_NGAY_KY1;
        //xác định form detai
        static FormBrowse oBrowse_detail = null;

        //Các tham số sử dụng chung
        public static string M_IP_TIEN;
        public static string M_IP_SL;
        public static string M_IP_TIEN_NT;
        public static string M_MA_DVCS;
        public static string M_ma_nt0;
        /// <summary>
        /// The g_ fields hold the filters of the last CallGridReport call, so CTRL_R can rerun the
        /// query with the same values.
        /// </summary>
        public static string g_kieu_bc = string.Empty;
        public static string g_tk = string.Empty;
        public static string g_tk_gt = string.Empty;
        public static string g_key = string.Empty;
        public static string g_key_gt = string.Empty;
        public static int g_so_ky_bc = 0;

        /// <summary>
        /// run Star up , khai báo các biến sử dụng chung
        /// </summary>

        public static DateTime g_ngay_ct;
        /// <summary>
        /// Reads options into the shared fields, then looks up the command row for Menu_Id. If a
        /// row is found it shows the filter form modally, and Run returns only after that form
        /// closes. Any exception goes to ErrorLog.CatchMessage instead of ending the app.
        /// </summary>
        public override void Run()
        {
            Namespace = "COTKTH2_TG";
            try
            {
                //load các giá trị sử dụng chung
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // The unit code is the first column of the first row of DmdvcsInfo, so that table
                // must hold at least one row.
                M_MA_DVCS = SysObj.DmdvcsInfo.Rows[0][0].ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                // This cast fails if the variable is not a DateTime. The catch below then logs the
                // error before any form is shown.
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");


                // When no command row is found for Menu_Id, nothing is shown and Run simply
                // returns.
                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (commandInfo != null)
                {
                    //load form cho người sù dụng chọn
                    _frmLoc = new FrmLoc();
                    // Reset before the dialog opens, so the Closing handlers added by CTRL_L
                    // cancel closes while the grid is open.
                    browseClosed = false;
                    // The title comes from bar when M_LAN is "V" and from bar2 otherwise, passed
                    // through SysFunc.Cat_Dau.
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
                    _frmLoc.ShowDialog();

                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }


        /// <summary>
        /// Call Report and Set report Properties
        /// </summary>
        /// <param name="isFirstLoad"></param>
        /// 
        ///
        ///  @ngay_Ct              datetime    , @kieu_bc varchar(5), @tk varchar(20), @tinhgt int, @tk_gt varchar(20), @key varchar(20) = '', @key_gt varchar(20) = '' as
        ///  @kieu_bc varchar(5) : Kiểu ngày từ ngày đến ngày / từ tuần đến tuần / từ tháng đến tháng / từ quý đến quý
        ///  @tk varchar       : co tai khoan hay không
        ///  @tinhgt int       : có lấy thông tin kết giao hay không
        ///  @tk_gt varchar(20): tai khoan object
        ///  @key varchar      : key hệ thống hoặc là các key khác ngoài các key hệ thống  gom thành một chuỗi với dấu cách
        ///  @key_gt varchar   : key hệ thông hoặc là các key khác ngoài các key hệ thống gom thành một chuỗi với dấu cách
        ///  @so_ky_bc int     : số kỳ báo cáo
     
        public static void CallGridReport(bool isFirstLoad, object ngay_ct, string kieu_bc, int so_ky_bc, string tk, object tinhgt, string tk_gt, string key, string key_gt, string group, bool kindReport)
        {
            // Each call first stores its arguments in the g_ fields. CTRL_R later passes them back
            // in, apart from tinhgt and the layout choice.
            g_ngay_ct = (DateTime)ngay_ct;
            g_kieu_bc = kieu_bc;
            g_tk = tk;
            g_tk_gt = tk_gt;
            g_key = key;
            g_key_gt = key_gt;
            g_so_ky_bc = so_ky_bc;
            g_group = group;
            #region==== if first load ====
            // The first load builds the command and the grid. Later loads reuse both and only
            // refresh the parameter values, data and layout.
            if (isFirstLoad)
            {

                // The procedure name is the part of store_proc before the first '|'. The arguments
                // are passed by position in this order, so the procedure's parameter list must
                // match it.
                cmd.CommandText = "Exec " + commandInfo["store_proc"].ToString().Split('|')[0] + " @ngay_ct, @kieu_bc, @so_ky_bc, @tk,@tinhgt, @tk_gt, @key, @key_gt, @no_co,@inGroup";
                // The date is sent as yyyyMMdd text: four-digit year, then two-digit month and
                // day. The refresh branch looks this parameter up by the same spelling,
                // "@ngay_Ct".
                cmd.Parameters.Add("@ngay_Ct", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ngay_ct.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ngay_ct);
                cmd.Parameters.Add("@kieu_bc", SqlDbType.VarChar, 4000).Value = kieu_bc;
                cmd.Parameters.Add("@so_ky_bc", SqlDbType.Int).Value = so_ky_bc;
                cmd.Parameters.Add("@tk", SqlDbType.VarChar, 4000).Value = tk;
                cmd.Parameters.Add("@tinhgt", SqlDbType.Int).Value = tinhgt;
                cmd.Parameters.Add("@tk_gt", SqlDbType.VarChar, 4000).Value = tk_gt;
                cmd.Parameters.Add("@key", SqlDbType.VarChar, 4000).Value = key;
                cmd.Parameters.Add("@key_gt", SqlDbType.VarChar, 4000).Value = key_gt;
                cmd.Parameters.Add("@no_co", SqlDbType.VarChar, 4000).Value = NoCo;
                cmd.Parameters.Add("@inGroup", SqlDbType.VarChar, 4000).Value = group;
                // Table 0 of the result must have a row carrying the vbrowse, vbrowse2, ebrowse
                // and ebrowse2 patterns. Table 1 holds the detail rows.
                dsReport = SysObj.ExcuteReader(cmd);

                #region==== config Field Layout ====

                //get field Show
                string tempBrowsePattem = string.Empty;
                DataTable dtTemp = dsReport.Tables[0].Copy();
                //if(M_LAN == "V") vbrow1 , else vbrow2
                if (M_LAN == "V")
                {
                    // kindReport true picks vbrowse or ebrowse, false picks the pattern ending in
                    // 2. CTRL_R derives this flag from the cbMau_bc value.
                    if (kindReport)
                        tempBrowsePattem = dtTemp.Rows[0]["vbrowse"].ToString();
                    else
                        tempBrowsePattem = dtTemp.Rows[0]["vbrowse2"].ToString();
                }
                else
                {
                    if (kindReport)
                        tempBrowsePattem = dtTemp.Rows[0]["ebrowse"].ToString();
                    else
                        tempBrowsePattem = dtTemp.Rows[0]["ebrowse2"].ToString();
                }

                // The pattern is a ';'-separated list whose items start with the field name
                // followed by ':'.
                string[] fieldShow = tempBrowsePattem.Split(';');
                string[] fieldCheck = group.Split(',');


                //bỏ field Show tương ứng khi chọn group
                for (int i = 0; i < fieldShow.Length; i++)
                {
                    string[] arrtemp = fieldShow[i].Split(':');
                    // Unit, department and account columns stay only if their name occurs anywhere
                    // in the group string; this is a substring test, and StartsWith also matches
                    // longer names. Example: with group "ma_dvcs,tk", items ma_dvcs:… and tk:…
                    // stay while ma_bpht:… and ten_bpht:… are dropped, and an item tk_no:… is
                    // dropped because "tk_no" does not occur in the group string.
                    if ((fieldShow[i].StartsWith("ma_dvcs") || fieldShow[i].StartsWith("ten_bpht") || fieldShow[i].StartsWith("ten_bpht2") || fieldShow[i].StartsWith("tk") || fieldShow[i].StartsWith("ma_bpht")) && !group.Contains(arrtemp[0]))
                    {
                        fieldShow[i] = "aaa";
                    }
                }
                // Each dropped field was marked "aaa", and it is left out here when the fields are
                // joined.
                tempBrowsePattem = string.Join(";", fieldShow.Where(f => f != "aaa"));
                #endregion==== config Field Layout ====

                //lay table chi tiet
                dsReport.Tables[1].TableName = "tbDetail";
                // The grid binds to a copy of the detail table, while dsReport keeps its own
                // tables for the F7 preview.
                DataTable dtDetail = dsReport.Tables[1].Copy();
                dsReport.Tables[1].TableName = "tbDetail";

                // dsReport goes to ReportManager.Preview with its tables under these names.
                dsReport.Tables[0].TableName = "dien_giai";
                dtDetail.TableName = "tbDetail";
                #region==== oBrowse ====

                // The grid is built from the detail view and the filtered pattern. The handlers
                // wired below make F7 preview the report, CTRL_R refresh the data and CTRL_L
                // reopen the filter form.
                oBrowse = new FormBrowse(SysObj, dtDetail.DefaultView, tempBrowsePattem);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                // CTRL_L uses the GridKeyUp_CTRL_R delegate type.
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                // The title appends the account: ": TK " plus tk in Vietnamese, ": Account " plus
                // tk otherwise.
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() + ": TK " + tk : commandInfo["bar2"].ToString() + ": Account " + tk);
                #endregion==== oBrowse ====
            }
            #endregion==== if first load ====
            else
            {

                #region==== ====excute command store and set paramerter

                // Refresh path. Parameters added on the first load are found by name and
                // overwritten, so this indexer throws if no first load has set up cmd.
                cmd.Parameters["@ngay_Ct"].Value = string.IsNullOrEmpty(ngay_ct.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ngay_ct);
                cmd.Parameters["@kieu_bc"].Value = kieu_bc;
                cmd.Parameters["@so_ky_bc"].Value = so_ky_bc;
                cmd.Parameters["@tk"].Value = tk;
                cmd.Parameters["@tinhgt"].Value = tinhgt;
                cmd.Parameters["@tk_gt"].Value = tk_gt;
                cmd.Parameters["@key"].Value = key;
                cmd.Parameters["@key_gt"].Value = key_gt;
                cmd.Parameters["@no_co"].Value = NoCo;
                cmd.Parameters["@inGroup"].Value = group;
                // The old tables are cleared before the new result set replaces dsReport.
                dsReport.Tables.Clear();
                dsReport = SysObj.ExcuteReader(cmd);

                // Same split as the first load: table 1 becomes the grid's copy and table 0
                // supplies the pattern.
                DataTable dtDetail = dsReport.Tables[1].Copy();
                dsReport.Tables[1].TableName = "tbDetail";
                dsReport.Tables[0].TableName = "dien_giai";
                dtDetail.TableName = "tbDetail";
                //get Field Show
                string tempBrowsePattem = string.Empty;
                DataTable dtShow = dsReport.Tables[0].Copy();
                if (M_LAN == "V")
                {
                    if (kindReport)
                        tempBrowsePattem = dtShow.Rows[0]["vbrowse"].ToString();
                    else
                        tempBrowsePattem = dtShow.Rows[0]["vbrowse2"].ToString();
                }
                else
                {
                    if (kindReport)
                        tempBrowsePattem = dtShow.Rows[0]["ebrowse"].ToString();
                    else
                        tempBrowsePattem = dtShow.Rows[0]["ebrowse2"].ToString();
                }

                string[] fieldShow = tempBrowsePattem.Split(';');
                string[] fieldCheck = group.Split(',');


                //bỏ field Show
                for (int i = 0; i < fieldShow.Length; i++)
                {
                    string[] arrtemp = fieldShow[i].Split(':');
                    // Same column filter as the first load, applied to the newly chosen pattern.
                    if ((fieldShow[i].StartsWith("ma_dvcs") || fieldShow[i].StartsWith("ten_bpht") || fieldShow[i].StartsWith("ten_bpht2") || fieldShow[i].StartsWith("tk") || fieldShow[i].StartsWith("ma_bpht")) && !group.Contains(arrtemp[0]))
                    {
                        fieldShow[i] = "aaa";
                    }
                }
                tempBrowsePattem = string.Join(";", fieldShow.Where(f => f != "aaa"));
                #endregion==== ====

                #region==== update fieldLayout ====

                // The layout is rebuilt from the new pattern before the new view is bound, because
                // the columns can change with kindReport and group.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, tempBrowsePattem, dtDetail);
                oBrowse.DataGrid.FieldLayouts.Add(fl);
                // Sum fields are recreated from the same pattern.
                SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, tempBrowsePattem);
                oBrowse.DataGrid.DataSource = dtDetail.DefaultView;
                #endregion==== update fieldLayout ====

                #region update pattem
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() + ": TK " + tk : commandInfo["bar2"].ToString() + ": Account " + tk);
                #endregion update pattem
                #region load lại innerGroup

                // Summaries from the previous layout are cleared, then UpdateSumaryFields
                // recreates them for the new fields.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();

                oBrowse.SetActiveRecord();
                #endregion load lại innerGroup
            }
            #region ==== showReport ====

            // Only the first load opens the grid; refreshes run while it is already open.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "COPHITH1_TG_1";
                // Blocks until the user closes the grid.
                oBrowse.ShowDialog();
                // Set before the filter form is closed, so its Closing handlers let this close go
                // through.
                browseClosed = true;
                // Runs only after the grid dialog is closed, and closes the form even once Ctrl+L
                // has added its Closing handler.
                _frmLoc.Close();
            }
            #endregion ==== showReport ====

        }
        #region sự kiện



        /// <summary>
        /// Marks the filter form as no longer first-load and shows it again with focus on
        /// txtKieuBc, so filters can change while the grid stays open.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = System.Windows.Visibility.Visible;
            _frmLoc.txtKieuBc.Focus();
            // While the grid is open, closing the filter form is cancelled and the form is only
            // hidden, so it can be shown again. Each Ctrl+L adds one more such handler, and they
            // all do the same thing.
            _frmLoc.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = System.Windows.Visibility.Hidden;
            };
        }
        private static void oBrowse_F5(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Returns 0 for null or for text that does not parse as a decimal under the current
        /// culture; otherwise returns the parsed value. For example, "12.5" gives 12.5 where '.' is
        /// the decimal separator.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal output = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out output);

            return output;
        }


        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            // Previews rep_file from the command row over the whole last result set, including the
            // dien_giai and tbDetail tables.
            ReportManager rpt = new ReportManager(SysObj, commandInfo["rep_file"].ToString(), 1);
            rpt.Preview(dsReport);


        }
        /// <summary>
        /// Reruns the query with the stored g_ filters, but reads tinhgt and the layout choice
        /// fresh from the filter form's cbTinhGT and cbMau_bc.
        /// </summary>
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool tempKindReport = true;
            // Parses the cbMau_bc value as a bool: true keeps the vbrowse/ebrowse pattern and
            // false switches to the pattern ending in 2. Text other than a boolean makes
            // bool.Parse throw.
            if (!bool.Parse(_frmLoc.cbMau_bc.Value.ToString()))
            {
                tempKindReport = false;
            }
            CallGridReport(false, g_ngay_ct, g_kieu_bc, g_so_ky_bc, g_tk, _frmLoc.cbTinhGT.Value, g_tk_gt, g_key, g_key_gt, g_group, tempKindReport);
        }
        #endregion sự kiện

        /// <summary>
        /// Returns one part of a '|'-separated browse string from commandInfo. Vbrowse1 or Ebrowse1
        /// is used for kindReport 1, Vbrowse2 or Ebrowse2 for 2. isDetail 1 returns part 0, 2
        /// returns part 1 and 0 returns part 2; for example, "a|b|c" with isDetail 0 gives "c". Any
        /// other kindReport or isDetail gives an empty string.
        /// </summary>
        public static string fieldShow(int kindReport, int isDetail)
        {
            string output = string.Empty;
            string[] sub = new string[2];
            // M_LAN is read from the options and upper-cased, so "v" also selects the Vietnamese
            // columns. Any other value falls to the English branch.
            string tempLanguage = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (tempLanguage)
            {
                #region===== Vie =====

                case "V":
                    switch (kindReport)
                    {
                        #region===== Mau Bang =====
                        //Mau bang
                        case 1:
                            // The string needs at least three '|'-separated parts when isDetail is
                            // 0.
                            sub = commandInfo["Vbrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                output = sub[2];
                            }
                            if (isDetail == 1)
                            {
                                output = sub[0];
                            }
                            if (isDetail == 2)
                            {
                                output = sub[1];
                            }
                            break;
                        #endregion===== Mau Bang =====
                        #region===== Mau Cot =====
                        //Mau cot
                        case 2:
                            sub = commandInfo["Vbrowse2"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                output = sub[2];
                            }
                            if (isDetail == 1)
                            {
                                output = sub[0];
                            }
                            if (isDetail == 2)
                            {
                                output = sub[1];
                            }
                            break;
                        #endregion===== Mau Cot =====
                    }
                    break;
                #endregion===== Vie =====

                #region===== Eng =====

                default:
                    switch (kindReport)
                    {
                        #region===== Mau Bang =====

                        //Mau bang
                        case 1:
                            sub = commandInfo["Ebrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                output = sub[2];
                            }
                            if (isDetail == 1)
                            {
                                output = sub[0];
                            }
                            if (isDetail == 2)
                            {
                                output = sub[1];
                            }
                            break;

                        #endregion===== Mau Bang =====
                        #region===== Mau Cot =====
                        //Mau cot
                        case 2:
                            sub = commandInfo["Ebrowse2"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                output = sub[2];
                            }
                            if (isDetail == 1)
                            {
                                output = sub[0];
                            }
                            if (isDetail == 2)
                            {
                                output = sub[1];
                            }
                            break;
                        #endregion===== Mau Cot =====
                    }
                    break;
                    #endregion===== Eng =====
            }
            return output;
        }


        /// <summary>
        /// tạo table theo yêu cầu cập báo biểu
        /// </summary>
        /// <param name="ngay11"></param>
        /// <param name="ngay12"></param>
        /// <param name="ngay21"></param>
        /// <param name="ngay22"></param>
        /// <returns></returns>
        public static DataTable CreateTableInfo(object ngay11, object ngay12, object ngay21, object ngay22)
        {
            // Builds a one-row table named tableInfo. Its columns carry the period and account
            // titles as default values.
            DataTable dtInfo = new DataTable();
            dtInfo.TableName = "tableInfo";
            // Each period reads "start - end" in dd/MM/yyyy. The Replace turns '-' into '/' for
            // cultures whose date separator is '-'. An argument whose text is empty leaves its
            // side blank. The results are also kept in the static title fields.
            title_ky1 = (string.IsNullOrEmpty(ngay11.ToString()) ? "" : string.Format("{0:dd/MM/yyyy}", (DateTime)ngay11).Replace("-", "/")) + " - " + (string.IsNullOrEmpty(ngay12.ToString()) ? "" : string.Format("{0:dd/MM/yyyy}", (DateTime)ngay12).Replace("-", "/"));
            title_ky2 = (string.IsNullOrEmpty(ngay21.ToString()) ? "" : string.Format("{0:dd/MM/yyyy}", (DateTime)ngay21).Replace("-", "/")) + " - " + (string.IsNullOrEmpty(ngay22.ToString()) ? "" : string.Format("{0:dd/MM/yyyy}", (DateTime)ngay22).Replace("-", "/"));
            // The label is Vietnamese when M_LAN is "V" and English otherwise, followed by Ten_tk.
            string title_TK = (M_LAN.Equals("V") ? "TÀI KHOẢN: " : "ACCOUNT: ") + Ten_tk;
            DataColumn col;
            col = new DataColumn("title_ky1", typeof(string));
            col.DefaultValue = title_ky1;
            dtInfo.Columns.Add(col);
            col = new DataColumn("title_ky2", typeof(string));
            col.DefaultValue = title_ky2;
            dtInfo.Columns.Add(col);
            col = new DataColumn("title_TK", typeof(string));
            col.DefaultValue = title_TK;
            dtInfo.Columns.Add(col);
            // The row is added after all columns exist, so it takes each column's DefaultValue.
            DataRow dr = dtInfo.NewRow();
            dtInfo.Rows.Add(dr);
            return dtInfo;
        }
    }
}

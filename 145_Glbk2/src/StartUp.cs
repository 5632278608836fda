/*
 * Runs one report screen. Run loads the menu's command row, picks the title for the current
 * language and shows the filter dialog modally, then ends the process when that dialog returns.
 * CallReport runs the configured stored procedure through the shared static command and keeps its
 * result in dstmp. On the first load it builds a FormBrowse grid and hooks its keys; later calls
 * reuse the command's named parameters and rebind the same grid, so a first load must come first.
 * Ctrl+R reruns with the filter's values, Ctrl+L shows the filter again, and F7 prints from
 * dsGlbk2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data;
using Infragistics.Windows.DataPresenter;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using JalroTra;

namespace Glbk2
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Lives for the whole run and collects the tables passed to report preview: tableInfo is
        /// replaced on each load and tableDetail on each print.
        /// </summary>
        public static DataSet dsGlbk2 = new DataSet();
        /// <summary>
        /// Holds the mau_bc of the last CallReport, so Ctrl+R and Print use the same report style;
        /// it stays -1 until the first call.
        /// </summary>
        private static int KindStyleReport = -1;
        public static string Title = "";
        public static string TableList = "v_GLBK2";
        /// <summary>
        /// Shared by all loads: the first load adds the parameters, and later loads only set their
        /// values by name.
        /// </summary>
        private static System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
        public static System.Data.DataRow CommandInfo;
        public static string sTitle = "";
        public static DateTime M_ngay_ct0;
        private static FrmFilter _Form = null;
        private static FormBrowse oBrowse = null;
        /// <summary>
        /// Last stored procedure result: table 0 is the grid and detail rows, table 1 holds the
        /// total row.
        /// </summary>
        private static DataSet dstmp;

        // hàm chính tại dây sẽ khởi động ứng dụng
        public override void Run()
        {
            // Nếu CommandInfo == null tức có lỗi xảy ra nên stop chương trình.
            //---------------------------------------------------------------------
            Namespace = "Glbk2";
            // This row also supplies store_proc, rep_file and the Vbrowse1/2 and Ebrowse1/2 column
            // specs read later.
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
            
            if (CommandInfo != null)
            {
                sTitle = LorlaNor.SysFunc.Cat_Dau(CommandInfo["title"].ToString());
				// Any language code other than "V" uses title2.
				if (M_LAN != "V")  
					sTitle = LorlaNor.SysFunc.Cat_Dau(CommandInfo["title2"].ToString());          
                _Form = new FrmFilter();
                _Form.Title = sTitle;
                // Blocks until the filter dialog closes, after which Environment.Exit ends the
                // process with code 0.
                _Form.ShowDialog();
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Builds the one-row header table for the report; NewRow fills each column from its
        /// DefaultValue, so the row carries the passed account, names and dates.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay, string tk, string ten_tk, string ten_tk2)
        {
            DataTable tableInfo = new DataTable();
            tableInfo.TableName = "tableInfo";
            DataColumn colNgay_ct1;
            DataColumn colNgay_ct2;
            DataColumn colTK;
            DataColumn colTenTK;
            DataColumn colTenTK2;

            colTK = new DataColumn("tk", typeof(string));
            colTK.DefaultValue = tk;
            tableInfo.Columns.Add(colTK);

            colTenTK = new DataColumn("ten_tk", typeof(string));
            colTenTK.DefaultValue = ten_tk;
            tableInfo.Columns.Add(colTenTK);

            colTenTK2 = new DataColumn("ten_tk2", typeof(string));
            colTenTK2.DefaultValue = ten_tk2;
            tableInfo.Columns.Add(colTenTK2);

            colNgay_ct1 = new DataColumn("ngay_ct1", typeof(DateTime));
            colNgay_ct1.DefaultValue = tu_ngay;
            tableInfo.Columns.Add(colNgay_ct1);

            colNgay_ct2 = new DataColumn("ngay_ct2", typeof(DateTime));
            colNgay_ct2.DefaultValue = den_ngay;
            tableInfo.Columns.Add(colNgay_ct2);

            DataRow drNew = tableInfo.NewRow();
            tableInfo.Rows.Add(drNew);
            return tableInfo;
        }

        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay, string tk, string ten_tk, string ten_tk2, string condition, string loai_bc, int mau_bc)
        {
            // When tk holds several accounts separated by commas, the dash is left out, and
            // GetTenTk only finds a name if dmtk has a row with that exact string.
            SmReport.QuickReport.Properties["SubTitle"] = string.Format("TÀI KHOẢN: {0} {1} {2}", tk, tk.Contains(",") ? "" : "-", GetTenTk(tk, 0));
            SmReport.QuickReport.Properties["SubTitle2"] = string.Format("ACCOUNT: {0} {1} {2}", tk, tk.Contains(",") ? "" : "-", GetTenTk(tk, 1));

            string ten_tk0 = GetTenTk(tk, 0);
            string store = CommandInfo["store_proc"].ToString();
            string strTableShow = GetTableShow(mau_bc, loai_bc);

            // Dates go to the procedure as yyyyMMdd text, so 5 March gives a value ending in 0305;
            // a value whose ToString is empty is sent as an empty string.
            string sngay_ct1 = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            string sngay_ct2 = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);
            KindStyleReport = mau_bc;

            try
            {

                if (isFirstLoad)
                {
                    // set param
                    cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @tk, @condition, @loai_bc";

                    // Clearing first lets a repeated first load add the same parameter names again
                    // without a duplicate.
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = sngay_ct1;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = sngay_ct2;
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@condition", SqlDbType.NVarChar).Value = condition;
                    cmd.Parameters.Add("@loai_bc", SqlDbType.Char).Value = loai_bc;

                    dstmp = Sql.ExcuteReader(cmd);

                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        // them thong tin hien thị phiếu tổng hợp
                        if (dsGlbk2.Tables["tableInfo"] != null)
                            dsGlbk2.Tables.Remove("tableInfo");
                        dsGlbk2.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, GetTenTk(tk, 0), GetTenTk(tk, 1)).Copy());
                        if (M_LAN != "V")
                        {
                            // For non-Vietnamese display, rows with no stt_rec get their
                            // description rebuilt from ma and ten2.
                            foreach (DataRow dr in dstmp.Tables[0].Rows)
                                if (dr["stt_rec"] == DBNull.Value)
                                    dr["dien_giai"] = dr["ma"].ToString().Trim() + " - " + dr["ten2"].ToString().Trim();
                        }
                        oBrowse = new FormBrowse(SysObj, dstmp.Tables[0].DefaultView, strTableShow);
                        oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                        oBrowse.frmBrw.Title = sTitle + (M_LAN.Equals("V") ? ": Tk " : ": Account ") + tk;

                        // Rows are coloured by their tag column; Print later keeps only rows whose
                        // tag is '1'.
                        oBrowse.SetRowColorByTag("tag", "0");
                    }

                }
                else
                {
                    // A reload needs a result from an earlier load; otherwise it returns without
                    // doing anything.
                    if (dsGlbk2 == null || dstmp == null)
                        return;

                    dstmp.Tables.Remove(dstmp.Tables[0]);

                    // These named parameters exist only after a first load has added them to this
                    // shared command.
                    cmd.Parameters["@store"].Value = store;
                    cmd.Parameters["@ngay_ct1"].Value = sngay_ct1;
                    cmd.Parameters["@ngay_ct2"].Value = sngay_ct2;
                    cmd.Parameters["@tk"].Value = tk;
                    cmd.Parameters["@condition"].Value = condition;
                    cmd.Parameters["@loai_bc"].Value = loai_bc;

                    dstmp = Sql.ExcuteReader(cmd);

                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        if (M_LAN != "V")
                        {
                            foreach (DataRow dr in dstmp.Tables[0].Rows)
                                if (dr["stt_rec"] == DBNull.Value)
                                    dr["dien_giai"] = dr["ma"].ToString().Trim() + " - " + dr["ten2"].ToString().Trim();
                        }
                        if (dsGlbk2.Tables["tableInfo"] != null)
                            dsGlbk2.Tables.Remove("tableInfo");
                        dsGlbk2.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, GetTenTk(tk, 0), GetTenTk(tk, 1)).Copy());
                        // The layout is rebuilt because strTableShow depends on mau_bc, loai_bc
                        // and the debit/credit option, which may have changed since the last load.
                        oBrowse.DataGrid.FieldLayouts.Clear();
                        FieldLayout layout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, strTableShow, dstmp.Tables[0]);
                        oBrowse.DataGrid.FieldLayouts.Add(layout);

                        // cập nhật fieldSum
                        SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, strTableShow);

                        oBrowse.DataGrid.DataSource = dstmp.Tables[0].DefaultView;
                        oBrowse.frmBrw.Title = sTitle + (M_LAN.Equals("V") ? ": Tk " : ": Account ") + tk;
                        // Existing summary definitions are cleared before UpdateSumaryFields is
                        // called again.
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                    }
                    oBrowse.SetActiveRecord();

                }

                // Grand totals come from the first row of the second result table and stay 0 when
                // that table has no rows.
                decimal t_ps_no = 0, t_ps_co = 0, t_ps_no_nt = 0, t_ps_co_nt = 0;

                if (dstmp.Tables[1].Rows.Count > 0)
                {
                    t_ps_no = DecimalTryParse(dstmp.Tables[1].Rows[0]["t_ps_no"]);
                    t_ps_co = DecimalTryParse(dstmp.Tables[1].Rows[0]["t_ps_co"]);
                    t_ps_no_nt = DecimalTryParse(dstmp.Tables[1].Rows[0]["t_ps_no_nt"]);
                    t_ps_co_nt = DecimalTryParse(dstmp.Tables[1].Rows[0]["t_ps_co_nt"]);
                }

                // Labels match the field names by position: "Total:" goes under so_ct, local
                // amounts use the M_IP_TIEN format and foreign-currency amounts use M_IP_TIEN_NT.
                oBrowse.AddValueSummary(new string[]{"so_ct", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt"},
                    new string[]{M_LAN == "V" ? "Tổng cộng:" : "Total:", 
                    t_ps_no.ToString(Sys.Option.M_IP_TIEN), t_ps_co.ToString(Sys.Option.M_IP_TIEN), 
                    t_ps_no_nt.ToString(Sys.Option.M_IP_TIEN_NT), t_ps_co_nt.ToString(Sys.Option.M_IP_TIEN_NT)});

                // Only the first load opens the browse modally; when it returns, the filter form
                // is asked to close.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Glbk2Browse";
                    oBrowse.ShowDialog();
                    _Form.Close();
                }
            }
            catch (Exception ex)
            {

                // Errors are logged and not rethrown, so the caller carries on.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Runs a dmtk lookup on each call: lan 0 gives ten_tk and any other value gives ten_tk2,
        /// in upper case, or "" when the account is not found.
        /// </summary>
        public static string GetTenTk(string tk, int lan)
        {
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("SELECT ten_tk, ten_tk2 FROM dmtk WHERE tk = @tk");
            cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
            DataSet ds = Sql.ExcuteReader(cmd);
            if (ds.Tables[0].Rows.Count > 0)
            {
                if (lan == 0)
                    return ds.Tables[0].Rows[0]["ten_tk"].ToString().ToUpper();
                return ds.Tables[0].Rows[0]["ten_tk2"].ToString().ToUpper();
            }
            return "";
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string sloai_bc = ((_Form.cbloai_bc.Value).ToString());
            // Reloads with the filter form's current values and the last report style; the name
            // arguments are empty because CallReport looks the names up itself.
            CallReport(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.txttk.Text, "", "", _Form.GetStringCondition(), sloai_bc, KindStyleReport);
        }

        // show filter
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;

            _Form.Visibility = System.Windows.Visibility.Visible;
            _Form.txtngay_ct1.Focus();
            // The close is cancelled and the form hidden, so the same filter instance and its
            // values stay in use for Ctrl+R, GetTableShow and Print.
            _Form.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _Form.Visibility = System.Windows.Visibility.Hidden;
            };
        }

        // hàm gọi khi in báo cáo
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        private static void Print()
        {
            ReportManager reportManager = null;
            // Report type "3" uses the GLBK2_KH layout, matching the second column spec chosen in
            // GetTableShow.
            if ((_Form.cbloai_bc.Value).ToString() == "3")
                reportManager = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport, "GLBK2_KH");
            else
                reportManager = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport, "GLBK2");

            // remove table
            if (dsGlbk2.Tables["tableDetail"] != null)
                dsGlbk2.Tables.Remove("tableDetail");

            // Works on a copy so the grid's rows are not filtered; ToTable keeps the name
            // tableDetail and only the rows with tag '1'.
            DataTable tableDetail = dstmp.Tables[0].Copy();
            tableDetail.TableName = "tableDetail";
            tableDetail.DefaultView.RowFilter = "tag = '1'";
            dsGlbk2.Tables.Add(tableDetail.DefaultView.ToTable());

            // print report
            reportManager.Preview(dsGlbk2);
        }

        /// <summary>
        /// Picks the column spec from CommandInfo by language and mau_bc, then splits it on '|':
        /// for example, Vbrowse1 "A|B" with loai_bc "3" gives "B", and any other loai_bc gives "A".
        /// </summary>
        private static string GetTableShow(int mau_bc, string loai_bc)
        {
            string tableShow = string.Empty;

            string[] strArrTables = null;
            switch (StartupBase.M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            strArrTables = CommandInfo["Vbrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            strArrTables = CommandInfo["Vbrowse2"].ToString().Split('|');
                            break;

                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            strArrTables = CommandInfo["Ebrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            strArrTables = CommandInfo["Ebrowse2"].ToString().Split('|');
                            break;

                    }
                    break;
            }

            if (loai_bc == "3")
                tableShow = strArrTables[1];
            else
                tableShow = strArrTables[0];

            // Option "1" inserts iv: after the credit field names, so "ps_co:120" becomes
            // "ps_co:iv:120", and option "2" does the same for the debit fields; the _nt fields
            // need their own Replace because "ps_co:" does not match inside "ps_co_nt:".
            if (_Form.txtghi_no_co.Text.Trim().Equals("1"))
            {
                tableShow = tableShow.Replace("ps_co:", "ps_co:iv:");
                tableShow = tableShow.Replace("ps_co_nt:", "ps_co_nt:iv:");
            }
            if (_Form.txtghi_no_co.Text.Trim().Equals("2"))
            {
                tableShow = tableShow.Replace("ps_no:", "ps_no:iv:");
                tableShow = tableShow.Replace("ps_no_nt:", "ps_no_nt:iv:");
            }
            return tableShow;
        }

        /// <summary>
        /// Returns 0 for null, for DBNull (its empty text does not parse), or for any text that
        /// does not parse under the current culture.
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

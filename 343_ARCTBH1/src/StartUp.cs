/*
 * Runs one report screen. Run reads system options and the menu's command row, then shows the
 * filter dialog FrmLoc. CallGridReport stores the chosen filters in static fields, runs the stored
 * procedure named in the command row, and names its result tables. It also adds a one-row caption
 * table, then either opens a grid browse window or refreshes the one already open. Key handlers on
 * that grid preview the printed report (F7), re-query with the stored filters (Ctrl+R), and reopen
 * the filter dialog (Ctrl+L). Run must come first because it sets commandInfo, M_LAN and _frmLoc,
 * and the first-load call must come before any refresh because it builds cmd's parameters and
 * oBrowse.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using DalnoLio;

using System.Windows;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport4;
using SmErrorLib;
using Infragistics.Windows.DataPresenter;

namespace ARCTBH1
{
    /// <summary>
    /// All report state is kept in static fields, so the filter dialog, the grid window and the key
    /// handlers all read and write the same values.
    /// </summary>
    class StartUp : StartupBase
    {
        /// <summary>
        /// Grid window created on the first load and reused with new data by each later refresh.
        /// </summary>
        public static FormBrowse oBrowse;
        /// <summary>
        /// The filter dialog stays alive for the whole session; between uses Ctrl+L hides it rather
        /// than closing it.
        /// </summary>
        public static FrmLoc _frmLoc;
        /// <summary>
        /// Run sets this false and CallGridReport sets it true once the browse window returns; the
        /// Closing handler added in oBrowse_CTRL_L cancels a close only while it is false.
        /// </summary>
        private static bool browseClosed;
        /// <summary>
        /// After a query this holds the tables tbtong, tbDetail and tableInfo, and it is the
        /// dataset passed to the report preview.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static DataSet dsPrint = new DataSet();
        public static DataSet dsReport_Ct = new DataSet();
        public static string tableList = "v_ARCTBH1";
        public static DataRow commandInfo;
        /// <summary>
        /// One shared command: its parameters are added on the first load only, and later refreshes
        /// change their values by name.
        /// </summary>
        static System.Data.SqlClient.SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Stays -1 until the first load, which sets 1 or 2; it chooses the grid column set and is
        /// passed to the report manager.
        /// </summary>
        public static int kindStyleReport = -1;
        /// <summary>
        /// The same default is put back in Run when the command row's Parameter value is empty.
        /// </summary>
        public static string Parameters = "521";


        //Các biến nguyên tệ
        public static DateTime M_NGAY_KY1, M_NGAY_CT1;
        /// <summary>
        /// Read as strings from system options in Run.
        /// </summary>
        public static string M_IP_TIEN_NT, M_IP_TIEN, M_IP_SL, M_ma_nt0;
        /// <summary>
        /// The g_ fields keep the last filter values so Ctrl+R can repeat the query without the
        /// dialog.
        /// </summary>
        public static DateTime g_ctTuNg;
        public static DateTime g_ctDenNg;
        public static string g_tkdt;
        public static string g_tkgt;
        public static string g_tk_thue;
        /// <summary>
        /// Sent to the procedure as "1" when true and "0" otherwise.
        /// </summary>
        public static bool isgop_ct = false;
        public static string g_tk_thue_gt = "";
        public static string g_quyenso;
        public static string g_filter = string.Empty;
        /// <summary>
        /// The title format "{0}: {2}" places ten_vt_loc after the menu caption; ma_vt_loc fills
        /// {1}, which the format does not use.
        /// </summary>
        public static string ma_vt_loc = "";
        public static string ten_vt_loc = "";
        public override void Run()
        {
            Namespace = @"ARCTBH1";
            try
            {
                // M_NGAY_CT1 is parsed from the option's text, while M_NGAY_KY1 is unboxed
                // directly, so that option must already hold a DateTime.
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                M_NGAY_CT1 = DateTime.Parse(SysObj.GetSysVar("M_NGAY_CT1").ToString());
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // When menu_copy names another menu entry that resolves, its four browse column
                // specs replace this entry's specs, so both screens use the same grid layouts.
                string cc = commandInfo["menu_copy"].ToString().Trim();
                if (cc != "")
                {
                    DataRow commandInfoCopy = SysFunc.GetCommandInfo(SysObj, cc);
                    if (commandInfoCopy != null)
                    {
                        commandInfo["vbrowse1"] = commandInfoCopy["vbrowse1"];
                        commandInfo["vbrowse2"] = commandInfoCopy["vbrowse2"];
                        commandInfo["ebrowse1"] = commandInfoCopy["ebrowse1"];
                        commandInfo["ebrowse2"] = commandInfoCopy["ebrowse2"];
                    }
                }

                if (commandInfo != null)
                {
                    // M_LAN "V" chooses the caption in column bar; any other value chooses bar2.
                    M_LAN = SysObj.GetOption("M_LAN").ToString();

                    Parameters = commandInfo["Parameter"].ToString();
                    if (string.IsNullOrEmpty(Parameters))
                        Parameters = "521";

                    _frmLoc = new FrmLoc();
                    browseClosed = false;
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
                    // Run stays blocked here until the dialog truly closes, which CallGridReport
                    // does after its browse window returns.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading options or opening the dialog is only logged, and Run
                // then returns.
                ErrorLog.CatchMessage(ex); //SmErrorLib
            }
        }

        public static void CallGridReport(bool isFirstLoad, object ctTuNg, object ctDenNg, string tkdt, string tkgt, string tk_thue, string tk_thue_gt, string quyenso, string filter, bool kindReport)
        {
            // The date arguments must be boxed DateTime values, or these casts throw.
            g_ctTuNg = (DateTime)ctTuNg;
            g_ctDenNg = (DateTime)ctDenNg;
            g_tkdt = tkdt;
            g_tkgt = tkgt;
            g_tk_thue = tk_thue;
            g_tk_thue_gt = tk_thue_gt;
            g_quyenso = quyenso;
            g_filter = filter;

            if (isFirstLoad)
            {
                // The eight parameters are passed by position in this order, so the procedure's
                // parameter list must match it.
                cmd.CommandText = "Exec " + commandInfo["store_proc"]?.ToString() + "  @ctTuNg, @ctDenNg, @tkdt, @tkgt, @Tk_thue, @tk_thue_gt, @filter,@gop_ct";
                // Dates are sent as yyyyMMdd text; a date in month 3, day 5 is sent as its
                // four-digit year followed by 0305.
                cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctTuNg);
                cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctDenNg);
                cmd.Parameters.Add("@tkdt", SqlDbType.VarChar, 4000).Value = tkdt;
                cmd.Parameters.Add("@tkgt", SqlDbType.VarChar, 4000).Value = tkgt;
                cmd.Parameters.Add("@tk_thue", SqlDbType.VarChar, 4000).Value = tk_thue;
                cmd.Parameters.Add("@tk_thue_gt", SqlDbType.VarChar, 4000).Value = tk_thue_gt;
                cmd.Parameters.Add("@filter", SqlDbType.VarChar, 4000).Value = filter;
                cmd.Parameters.Add("@gop_ct", SqlDbType.Char).Value = isgop_ct ? "1" : "0";
                SysObj.SqlString(cmd);
                // The procedure must return at least two result sets: the summary set first and
                // the detail set second.
                dsReport = SysObj.ExcuteReader(cmd);
                // The grid gets its own copy of the detail rows, while dsReport keeps tbDetail for
                // F7 to filter and print.
                var dtDetail = dsReport.Tables[1].Copy();
                dsReport.Tables[0].TableName = "tbtong";
                dsReport.Tables[1].TableName = "tbDetail";
                dtDetail.TableName = "tbDetail";
                // The caption table becomes the third table, next to tbtong and tbDetail.
                dsReport.Tables.Add(CreateTableInfo(ctTuNg, ctDenNg, quyenso).Copy());

                // true gives column set 1 and false gives set 2; fieldShow and the report manager
                // use the same number.
                kindStyleReport = kindReport ? 1 : 2;
                string strTitle = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
                string formatStr = "{0}: {2}";
                strTitle = string.Format(formatStr, strTitle, ma_vt_loc, ten_vt_loc);
                oBrowse = new FormBrowse(SysObj, dtDetail.DefaultView, fieldShow(kindStyleReport, 0));
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = strTitle;
                // Rows whose tag field equals "1" are drawn in a different color.
                oBrowse.SetRowColorByTag("tag", "1");
            }
            else
            {
                // A refresh keeps the column layout chosen at first load: kindReport and
                // kindStyleReport are not used in this branch.
                dsReport.Tables.Clear();
                cmd.Parameters["@ctTuNg"].Value = string.IsNullOrEmpty(ctTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctTuNg);
                cmd.Parameters["@ctDenNg"].Value = string.IsNullOrEmpty(ctDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctDenNg);
                cmd.Parameters["@tkdt"].Value = tkdt;
                cmd.Parameters["@tkgt"].Value = tkgt;
                cmd.Parameters["@tk_thue"].Value = tk_thue;
                cmd.Parameters["@tk_thue_gt"].Value = tk_thue_gt;
                cmd.Parameters["@filter"].Value = filter;
                cmd.Parameters["@gop_ct"].Value = isgop_ct ? "1" : "0";
                dsReport = SysObj.ExcuteReader(cmd);
                var dtDetail = dsReport.Tables[1].Copy();
                dsReport.Tables[0].TableName = "tbtong";
                dsReport.Tables[1].TableName = "tbDetail";
                dtDetail.TableName = "tbDetail";
                dsReport.Tables.Add(CreateTableInfo(ctTuNg, ctDenNg, quyenso).Copy());
                string strTitle = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
                string formatStr = "{0}: {2}";
                strTitle = string.Format(formatStr, strTitle, ma_vt_loc, ten_vt_loc);
                oBrowse.frmBrw.Title = strTitle;
                oBrowse.frmBrw.oBrowse.DataSource = dtDetail.DefaultView;
                // Summaries from the earlier data are removed before they are rebuilt for the new
                // rows.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "ARCTBH1_1";
                // ShowDialog blocks until the user closes the grid; after that, browseClosed lets
                // the filter dialog close for real instead of being hidden.
                oBrowse.ShowDialog();
                browseClosed = true;
                _frmLoc.Close();
            }
        }


        private static decimal DecimalTryParse(object value)
        {
            // Returns 0 for null or for text that does not parse as a decimal; for example, "abc"
            // gives 0.
            decimal t;
            t = 0;
            if (value != null) decimal.TryParse(value.ToString(), out t);
            return t;
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Reopens the filter dialog in refresh mode. Each press adds one more Closing handler,
            // and while the grid is open every handler turns a close into a hide.
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = System.Windows.Visibility.Visible;
            _frmLoc.txtVatTu.IsFocus = true;
            _frmLoc.Closing += delegate (object ss, System.ComponentModel.CancelEventArgs ee)
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = System.Windows.Visibility.Hidden;
            };
        }

        public static void oBrowse_F7(Object sender, EventArgs e)
        {
            // Copies the rows that pass the grid's current filter into dsReport's tbDetail,
            // previews it with the first-load report style, and then restores the unfiltered
            // table.
            SmReport4.ReportManager oReport = new ReportManager(DalnoLio.StartupBase.SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            oReport.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "tbDetail");

        }

        public static void oBrowse_CTRL_R(Object sender, EventArgs e)
        {
            var bb = true;
            // The checkbox value must read "True" or "False", or bool.Parse throws; unchecked
            // sends false to CallGridReport.
            if (!bool.Parse(_frmLoc.cbMau_bc.Value.ToString()))
            {
                bb = false;
            }
            CallGridReport(false, g_ctTuNg, g_ctDenNg, g_tkdt, g_tkgt, g_tk_thue, g_tk_thue_gt, g_quyenso, g_filter, bb);
        }
        //Xử lý hiển thị các trường hiển thị trên gridcontrol
        public static string fieldShow(int kindReport, int isDetail)
        {
            string ct = string.Empty;
            // The language is read again and upper-cased. "V" selects the Vbrowse column specs and
            // any other language selects Ebrowse. A kindReport other than 1 or 2 returns an empty
            // string.
            var M_M_LAN1 = SysObj.GetOption("M_LAN").ToString().ToUpper();

            switch (M_M_LAN1)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 1:
                            ct = commandInfo["Vbrowse1"].ToString();

                            break;
                        case 2:

                            ct = commandInfo["Vbrowse2"].ToString();

                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 1:
                            ct = commandInfo["Ebrowse1"].ToString();

                            break;
                        case 2:
                            ct = commandInfo["Ebrowse2"].ToString();

                            break;
                        default:
                            break;
                    }
                    break;
            }

            return ct;
        }

        public static DataTable CreateTableInfo(object ctTuNg, object ctDenNg, string quyenso)
        {
            // Builds a one-row table whose values come only from column defaults, with a
            // Vietnamese caption column and an English one for each item; report layouts read them
            // from tableInfo.
            var tb = new System.Data.DataTable();
            tb.TableName = "tableInfo";

            var col1 = new System.Data.DataColumn("ctNgDenNg", typeof(string));
            // Both dates are shown as dd-MM-yyyy, and they must be boxed DateTime values for these
            // casts.
            col1.DefaultValue = "TỪ NGÀY: " + string.Format("{0:dd-MM-yyyy}", (DateTime)ctTuNg) + " ĐẾN NGÀY: " + string.Format("{0:dd-MM-yyyy}", (DateTime)ctDenNg);
            tb.Columns.Add(col1);

            var col7 = new System.Data.DataColumn("ctNgDenNg2", typeof(string));
            col7.DefaultValue = "FROM DATE: " + string.Format("{0:dd-MM-yyyy}", (DateTime)ctTuNg) + " TO DATE: " + string.Format("{0:dd-MM-yyyy}", (DateTime)ctDenNg);
            tb.Columns.Add(col7);

            var col2 = new System.Data.DataColumn("quyenso", typeof(string));
            col2.DefaultValue = "QUYỂN SỐ: " + quyenso;
            tb.Columns.Add(col2);

            var col8 = new System.Data.DataColumn("quyenso2", typeof(string));
            col8.DefaultValue = "SERIAL NO.: " + quyenso;
            tb.Columns.Add(col8);

            var col3 = new System.Data.DataColumn("vattu", typeof(string));
            // FrmLoc.vatTu and vatTu2 are static fields on the dialog; each is upper-cased before
            // it is added to its caption.
            col3.DefaultValue = "TÊN SẢN PHẨM (HÀNG HÓA, DỊCH VỤ, BẤT ĐỘNG SẢN ĐẦU TƯ): " + FrmLoc.vatTu.ToUpper();
            tb.Columns.Add(col3);

            var col9 = new System.Data.DataColumn("vattu2", typeof(string));
            col9.DefaultValue = "ITEM NAME (GOODS, SERVICES, REAL ESTATE): " + FrmLoc.vatTu2.ToUpper();
            tb.Columns.Add(col9);

            var col5 = new System.Data.DataColumn("ngMoSo", typeof(string));
            col5.DefaultValue = "Ngày mở sổ: " + FrmLoc.ngayMoSo;
            tb.Columns.Add(col5);

            var col6 = new System.Data.DataColumn("ngMoSo2", typeof(string));
            col6.DefaultValue = "Date opened: " + FrmLoc.ngayMoSo;
            tb.Columns.Add(col6);

            // NewRow fills every column from its DefaultValue, so this single row carries all the
            // captions.
            System.Data.DataRow row = tb.NewRow();
            tb.Rows.Add(row);
            return tb;
        }
    }

}

/*
 * Builds and shows a journal report with one column per contra account. Run loads the options, the
 * opening debit and credit accounts from dmnkc and the contra account list, then opens a modal
 * filter form. CallReport runs the stored procedure named in the menu command and fills dsGlsnkct
 * with a settings table, the detail rows and the account table. It also opens a browse grid where
 * F7 prints, Ctrl+R refreshes and Ctrl+L reopens the filter. Static fields carry state between
 * these steps, so the values Run loads must be in place before CallReport or Print read them.
 * AccountViewModel is a checkable account item that raises change notifications only for
 * IsChecked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using LorlaNor;
using SmErrorLib;
using SmReport;

namespace Glsnkct
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Report dataset passed to the report preview. CallReport fills it with tableInfo,
        /// tableDetail and tabletk_du, and Print writes running totals into its tableDetail.
        /// </summary>
        public static DataSet dsGlsnkct = new DataSet();
        /// <summary>
        /// Menu command row. Its title, title2, store_proc, rep_file and browse template columns
        /// are read by the other methods, so Run must load it before any report call.
        /// </summary>
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        public static string M_RFONTNAME;
        /// <summary>
        /// Template index from the last CallReport, reused by the Ctrl+R refresh. It stays -1 until
        /// the first call.
        /// </summary>
        private static int KindStyleReport = -1;
        private static FrmFilter _Form;
        /// <summary>
        /// Becomes true only after the modal browse returns. The Closing handlers added on Ctrl+L
        /// read it to decide whether to cancel closing.
        /// </summary>
        private static bool browseClosed;

        public static string Title = "";
        public static string TableList = "v_GLSNKTT";
        /// <summary>
        /// Shared by every CallReport call, so its parameters are cleared before each use.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        /// <summary>
        /// Result of the latest procedure call. Its first table is the grid's data source, while
        /// dsGlsnkct holds copies of it.
        /// </summary>
        private static DataSet dstmp = new DataSet();
        //biến lưu các tài khoản chi tiết
        public static DataTable DtTk_du;
        //biến lưu tài khoản mở sổ
        public static string M_TK_NO;
        /// <summary>
        /// Credit counterpart of M_TK_NO. It is read from dmnkc in Run, written back when the
        /// filter form closes and copied into tableInfo's tks_co column.
        /// </summary>
        public static string M_TK_CO;
        public static System.DateTime M_NGAY_MS;
        //table chứa tài khoản đối ứng trong sổ nhật ký chung
        public static string TableTk_du = "dmtkdusnkc";
        public static string M_MAU_TT_QD2;
        /// <summary>
        /// Set from M_MAU_TT_QD2 in Run. When it equals "TT133", the contra account queries leave
        /// out the row whose ten_in is '641'.
        /// </summary>
        public static string ttqd = string.Empty;

        /// <summary>
        /// The order of steps matters: options, ttqd and the account list must be loaded before the
        /// filter form opens, because the report and browse code reads them from the static fields.
        /// </summary>
        public override void Run()
        {
            Namespace = "Glsnkct";
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            // The date is taken only when the variable holds a non-blank value; otherwise
            // M_NGAY_MS keeps its current value.
            if (SysObj.GetSysVar("M_NGAY_MS") != null && SysObj.GetSysVar("M_NGAY_MS").ToString().Trim() != "") M_NGAY_MS = (DateTime)SysObj.GetSysVar("M_NGAY_MS");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            M_RFONTNAME = SysObj.GetOption("M_RFONTNAME").ToString();
            M_MAU_TT_QD2 = SysObj.GetOption("M_MAU_TT_QD2").ToString().Trim();
            if (!string.IsNullOrEmpty(M_MAU_TT_QD2))
            {
                // A local command, separate from the shared static cmd used by CallReport.
                SqlCommand cmd = new SqlCommand("SELECT ttqd FROM ttqd where mau = @mau");
                cmd.Parameters.Add("@mau", SqlDbType.NVarChar).Value = M_MAU_TT_QD2;
                DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];
                // Only the first matching row is used. With no match, ttqd keeps its previous
                // value.
                if (dt.Rows.Count > 0)
                    ttqd = dt.Rows[0][0].ToString().Trim();
            }
            //lưu giá trị của tài khoản được mở sổ ra
            DataRow dr = GetTk_No_Co();
            // Both accounts come from the 'NKC' row of dmnkc and are saved back there by
            // _Form_Closed.
            M_TK_NO = dr["tk_no"].ToString();
            M_TK_CO = dr["tk_co"].ToString();

            // The order of these rows numbers the columnNameN fields in the browse and in Print's
            // per-account totals.
            DtTk_du = GetTks_du();

            // Without command info for this menu, nothing is shown and the filter form is never
            // created.
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (CommandInfo != null)
            {
                Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());
                // Any language other than "V" uses the title2 column.
                if (M_LAN != "V") Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());
                _Form = new FrmFilter();
                browseClosed = false;
                SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                _Form.Closed += new System.EventHandler(_Form_Closed);
                // ShowDialog blocks until the filter form closes, after which _Form_Closed runs.
                _Form.ShowDialog();
            }
        }

        /// <summary>
        /// Writes the opening accounts back to dmnkc each time the filter form closes, whether or
        /// not they changed.
        /// </summary>
        private void _Form_Closed(object sender, System.EventArgs e)
        {
            UpdateTk_No_Co(M_TK_NO, M_TK_CO);
        }

        /// <summary>
        /// Returns a one-row settings table for the report. Every value is set as a column default,
        /// so the single new row picks up all of them.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay, object ngay_ms)
        {
            DataTable dt = new DataTable();
            dt.TableName = "tableInfo";
            DataColumn column1 = new DataColumn("M_ma_nt0", typeof(string));
            column1.DefaultValue = M_ma_nt0;
            dt.Columns.Add(column1);
            column1 = new DataColumn("M_IP_TIEN", typeof(string));
            column1.DefaultValue = M_IP_TIEN;
            dt.Columns.Add(column1);
            column1 = new DataColumn("M_IP_TIEN_NT", typeof(string));
            column1.DefaultValue = M_IP_TIEN_NT;
            dt.Columns.Add(column1);
            column1 = new DataColumn("FontNameReport", typeof(string));
            // The option holds the font name and size separated by ';'. For example, "Arial;10"
            // gives FontNameReport "Arial" and FontSizeReport 10.
            column1.DefaultValue = M_RFONTNAME.Trim().Split(';')[0].ToString();
            dt.Columns.Add(column1);
            column1 = new DataColumn("FontSizeReport", typeof(int));
            column1.DefaultValue = Convert.ToInt16(M_RFONTNAME.Trim().Split(';')[1]);
            dt.Columns.Add(column1);
            column1 = new DataColumn("ngay_ct1", typeof(DateTime));
            column1.DefaultValue = tu_ngay;
            dt.Columns.Add(column1);
            column1 = new DataColumn("ngay_ct2", typeof(DateTime));
            column1.DefaultValue = den_ngay;
            dt.Columns.Add(column1);
            column1 = new DataColumn("tks_co", typeof(string));
            column1.DefaultValue = M_TK_CO;
            dt.Columns.Add(column1);
            column1 = new DataColumn("ngay_ms", typeof(DateTime));
            column1.DefaultValue = ngay_ms;
            dt.Columns.Add(column1);


            // NewRow fills each column from its DefaultValue, which is how the settings reach the
            // row.
            DataRow drTmp = dt.NewRow();
            dt.Rows.Add(drTmp);
            return dt;
        }

        /// <summary>
        /// Copies the contra account list into a report table in the same order, so row k matches
        /// the columnName(k+1) fields.
        /// </summary>
        public static DataTable CreateTableTk_du()
        {
            DataTable dt = new DataTable();
            dt.TableName = "tabletk_du";
            DataColumn column1 = new DataColumn("ten_in", typeof(string));
            dt.Columns.Add(column1);
            column1 = new DataColumn("ten_in2", typeof(string));
            dt.Columns.Add(column1);
            column1 = new DataColumn("tk_du", typeof(string));
            dt.Columns.Add(column1);

            DataRow dr = null;
            for (int i = 0; i < DtTk_du.Rows.Count; i++)
            {
                dr = dt.NewRow();
                dr["ten_in"] = DtTk_du.Rows[i]["ten_in"].ToString();
                dr["ten_in2"] = DtTk_du.Rows[i]["ten_in2"].ToString();
                dr["tk_du"] = DtTk_du.Rows[i]["tk_du"].ToString().Trim();
                dt.Rows.Add(dr);
            }

            return dt;
        }


        /// <summary>
        /// Runs the stored procedure for the chosen dates, condition and unit, then rebuilds
        /// dsGlsnkct. The first load creates and shows the browse; a later call (Ctrl+R) rebinds
        /// the open browse in place.
        /// </summary>
        public static void CallReport(bool isFirstLoad, object tu_ngay,
                                      object den_ngay, string condition, string madvcs,
                                      int mau_bc, object ngay_ms)
        {
            string store_proc = CommandInfo["store_proc"].ToString();
            string strShowField = GetTableShow(mau_bc);
            // Dates are sent as eight-digit year-month-day text. A value whose string form is
            // empty, such as DBNull, sends an empty string instead.
            String tu_ngay_string = String.IsNullOrEmpty(tu_ngay.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            String den_ngay_string = String.IsNullOrEmpty(den_ngay.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)den_ngay);
            // Remembered so the Ctrl+R refresh can pass the same template back.
            KindStyleReport = mau_bc;
            int stt1 = 1;
            try
            {
                //gọi proc lần đầu
                if (isFirstLoad)
                {
                    // T-SQL EXEC with a variable runs the procedure whose name the variable holds.
                    // The shared command's parameters are cleared before being added, as in the
                    // refresh branch.
                    cmd.Parameters.Clear();
                    cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @condition, @ma_dvcs, @amount_debit";
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store_proc;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = tu_ngay_string;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = den_ngay_string;
                    cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = madvcs.Trim();
                    // Both branches send the fixed value "ps_co" for this argument.
                    cmd.Parameters.Add("@amount_debit", SqlDbType.VarChar).Value = "ps_co";

                    dstmp = SysObj.ExcuteReader(cmd);
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        dstmp.Tables[0].TableName = "tableDetail";
                        // The tables are cleared first so a repeated first load does not add a
                        // second table with the same name.
                        dsGlsnkct.Tables.Clear();

                        // Numbers only rows with a date, starting at 1 on each call. For example,
                        // rows with dates, no date, dates get stt1 values 1, unchanged and 2.
                        foreach (DataRowView drv in dstmp.Tables["tableDetail"].DefaultView)
                        {
                            if (drv["ngay"] == DBNull.Value) continue;
                            drv["stt1"] = stt1++;
                        }

                        //tao ra  & update tableInfo
                        dsGlsnkct.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, ngay_ms).Copy());

                        //update tableDetail
                        dsGlsnkct.Tables.Add(dstmp.Tables["tableDetail"].Copy());

                        //update tabletk_du
                        dsGlsnkct.Tables.Add(CreateTableTk_du().Copy());

                        //update browse
                        oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj,
                                                                    dstmp.Tables[0].DefaultView, strShowField);
                        // Ctrl+L reuses the Ctrl+R delegate type. All three handlers act on the
                        // shared static fields, not on the sender.
                        oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                        // Clicking a column header does nothing in this grid.
                        oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = LabelClickAction.Nothing;
                        oBrowse.frmBrw.Title = Title;
                        oBrowse.SetRowColorByTag("tag", "0");
                    }
                }
                else
                {
                    // A refresh before any first load returns without doing anything.
                    if (dsGlsnkct == null) return;
                    if (dstmp == null) return;
                    dstmp.Tables.Remove("tableDetail");

                    cmd.Parameters.Clear();
                    cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @condition, @ma_dvcs, @amount_debit";
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store_proc;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = tu_ngay_string;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = den_ngay_string;
                    cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = madvcs.Trim();
                    cmd.Parameters.Add("@amount_debit", SqlDbType.VarChar).Value = "ps_co";

                    dstmp = SysObj.ExcuteReader(cmd);
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        dstmp.Tables[0].TableName = "tableDetail";
                        // Only tableDetail and tableInfo are rebuilt, so new dates reach the
                        // report. tabletk_du is kept because the account list is loaded once in
                        // Run.
                        dsGlsnkct.Tables.Remove("tableDetail");
                        dsGlsnkct.Tables.Remove("tableInfo");

                        foreach (DataRowView drv in dstmp.Tables["tableDetail"].DefaultView)
                        {
                            if (drv["ngay"] == DBNull.Value) continue;
                            drv["stt1"] = stt1++;
                        }
                        //khởi tạo table info
                        dsGlsnkct.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, ngay_ms).Copy());

                        dsGlsnkct.Tables.Add(dstmp.Tables["tableDetail"].Copy());

                        // Rebinding the existing grid keeps the same browse window open instead of
                        // creating a new one.
                        oBrowse.frmBrw.oBrowse.DataSource = dstmp.Tables[0].DefaultView;

                        //xóa di summary field trong browse
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

                        //tinh tong cua group
                        oBrowse.UpdateSumaryFields();

                        //active field stt
                        oBrowse.SetActiveRecord();
                    }
                }

                //Update Sumary
                if (M_LAN == "V")
                    oBrowse.AddValueSummary(new string[] { "so_ct", "ngay_lct" },
                                                        new string[] { "Tổng cộng:", "Tổng cộng:" });
                else
                    oBrowse.AddValueSummary(new string[] { "so_ct", "ngay_lct" },
                                                        new string[] { "Total:", "Total:" });

                // Only the first load shows the browse. Refreshes update the window that is
                // already open.
                if (isFirstLoad)
                {

                    oBrowse.frmBrw.LanguageID = "GlsnkctBrowse";
                    oBrowse.ShowDialog();
                    // Set before the filter form is closed, so the Closing handlers let it close
                    // this time.
                    browseClosed = true;
                    // Once the modal browse closes, the filter form closes as well, even after
                    // Ctrl+L has hooked the cancelling Closing handler.
                    _Form.Close();
                }
            }


            catch (Exception e) { ErrorLog.CatchMessage(e); }

        }

        /// <summary>
        /// Shows the filter form again over the browse so the user can change the criteria.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, System.EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            // Focus is deferred at Background priority so it runs after the form has become
            // visible and been laid out.
            _Form.Dispatcher.BeginInvoke(
                      new Action(delegate
                      {
                          _Form.txtngay_ct1.Focus();
                      }),
                System.Windows.Threading.DispatcherPriority.Background);
            // While the browse is open, closing is cancelled, so the filter form stays alive to be
            // shown again. Each Ctrl+L attaches one more of these handlers.
            _Form.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            };

        }

        /// <summary>
        /// Reruns the report from the filter form's current values with the last template, through
        /// the refresh branch of CallReport.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, System.EventArgs e)
        {
            CallReport(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.GetCondition(),
          _Form.txtMaDVCS.Text, KindStyleReport, _Form.txtngay_ms.Value);
        }

        private static void oBrowse_F7(object sender, System.EventArgs e)
        {
            Print();

        }

        /// <summary>
        /// Previews the report from the rows currently visible in the grid. Before previewing, it
        /// fills each row's i_ columns with totals carried forward from all the rows above it.
        /// </summary>
        private static void Print()
        {
            ReportManager r = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            // The copy keeps only the grid's filtered rows, so the totals cover what is visible.
            // ResetFilter at the end restores the table.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGlsnkct, "tableDetail");
            DataRow drTmp = dsGlsnkct.Tables["tableDetail"].NewRow();
            // A blank row is appended at the end. The loop writes each row's totals from the rows
            // above, so this last row ends up holding the grand totals.
            dsGlsnkct.Tables["tableDetail"].Rows.InsertAt(drTmp, dsGlsnkct.Tables["tableDetail"].Rows.Count);
            decimal tong_ghi_no = 0, tong_ghi_co = 0, tong_tien_no = 0, tong_tien_co = 0, _ad1 = 0, _ad2 = 0,
            _ad3 = 0, _ad4 = 0;
            // The loop starts at 1, so row 0 keeps its own i_tien and per-account i_ values, which
            // serve as the starting sums.
            for (int i = 1; i < dsGlsnkct.Tables["tableDetail"].Rows.Count; i++)
            {
                //xét phần i_ghi_no_co
                if (dsGlsnkct.Tables["tableDetail"].Rows[i - 1]["tag"].ToString().Trim() == "0")
                {
                    _ad1 = 0;
                    _ad2 = 0;

                }
                else
                {
                    // An empty ghi_no_co or ghi_no_co_nt counts as zero.
                    _ad1 = string.IsNullOrEmpty(dsGlsnkct.Tables["tableDetail"].Rows[i - 1]["ghi_no_co"].ToString())
                        ? 0 : (decimal)dsGlsnkct.Tables["tableDetail"].Rows[i - 1]["ghi_no_co"];

                    _ad2 = string.IsNullOrEmpty(dsGlsnkct.Tables["tableDetail"].Rows[i - 1]["ghi_no_co_nt"].ToString())
                        ? 0 : (decimal)dsGlsnkct.Tables["tableDetail"].Rows[i - 1]["ghi_no_co_nt"];
                }

                // These totals start from zero. For example, previous rows with ghi_no_co 100 and
                // then 50 give rows 1 and 2 the values 100 and 150.
                dsGlsnkct.Tables["tableDetail"].Rows[i]["i_ghi_no_co"] = tong_ghi_no + _ad1;
                dsGlsnkct.Tables["tableDetail"].Rows[i]["i_ghi_no_co_nt"] = tong_ghi_co + _ad2;
                tong_ghi_no = tong_ghi_no + _ad1;
                tong_ghi_co = tong_ghi_co + _ad2;


                //xét phần tien cũng như thế này
                dsGlsnkct.Tables["tableDetail"].Rows[i]["i_tien"] = (decimal)dsGlsnkct.Tables["tableDetail"].Rows[i - 1]["i_tien"] +
                    (dsGlsnkct.Tables["tableDetail"].Rows[i - 1]["tien"].ToString().Equals("") ? 0 : (decimal)dsGlsnkct.Tables["tableDetail"].Rows[i - 1]["tien"]);
                dsGlsnkct.Tables["tableDetail"].Rows[i]["i_tien_nt"] = (decimal)dsGlsnkct.Tables["tableDetail"].Rows[i - 1]["i_tien_nt"] +
                   (dsGlsnkct.Tables["tableDetail"].Rows[i - 1]["tien_nt"].ToString().Equals("") ? 0 : (decimal)dsGlsnkct.Tables["tableDetail"].Rows[i - 1]["tien_nt"]);

                //xét phần tk_du
                for (int j = 1; j <= DtTk_du.Rows.Count; j++)
                {
                    string _columnName = "columnName" + j.ToString();
                    string _columnName_nt = "columnName" + j.ToString() + "_nt";
                    dsGlsnkct.Tables["tableDetail"].Rows[i]["i_" + _columnName] = (decimal)dsGlsnkct.Tables["tableDetail"].Rows[i - 1]["i_" + _columnName] +
                        (dsGlsnkct.Tables["tableDetail"].Rows[i - 1][_columnName].ToString().Equals("") ? 0 : (decimal)dsGlsnkct.Tables["tableDetail"].Rows[i - 1][_columnName]);
                    dsGlsnkct.Tables["tableDetail"].Rows[i]["i_" + _columnName_nt] = (decimal)dsGlsnkct.Tables["tableDetail"].Rows[i - 1]["i_" + _columnName_nt] +
                        (dsGlsnkct.Tables["tableDetail"].Rows[i - 1][_columnName_nt].ToString().Equals("") ? 0 : (decimal)dsGlsnkct.Tables["tableDetail"].Rows[i - 1][_columnName_nt]);
                }
            }

            // Previews the prepared data, then restores the detail table.
            r.Preview(dsGlsnkct);
            SysFunc.ResetFilter(ref dsGlsnkct, "tableDetail");
        }

        /// <summary>
        /// Builds the grid field list from the command's browse template for the current language
        /// and mau_bc. The "{0}" placeholder is replaced with the generated account columns.
        /// </summary>
        private static string GetTableShow(int mau_bc)//sẽ trả về chuỗi :s:hn:dotin1;column1:s:hn:dotin2;...
        {
            string strTableShow = string.Empty;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            strTableShow = CommandInfo["Vbrowse1"].ToString();
                            //hàm replace sẽ thay :n_pos thành chuối rỗng rồi chèn sẽ không bị sai trường n_pos
                            strTableShow = strTableShow.Replace("{0}:0", "{0}");
                            // The account fields take the place of the placeholder, so the browse
                            // shows one column per contra account.
                            strTableShow = String.Format(strTableShow, GetStringBrowseTks_du().Rows[0]["vbrowse1"].ToString());
                            break;
                        case 1:
                            strTableShow = CommandInfo["Vbrowse2"].ToString();
                            strTableShow = strTableShow.Replace("{0}:0", "{0}");
                            strTableShow = String.Format(strTableShow, GetStringBrowseTks_du().Rows[0]["vbrowse2"].ToString());
                            break;
                    }
                    break;

                default:
                    // Other languages use the E templates but the same generated columns, whose
                    // labels were already chosen by M_LAN.
                    switch (mau_bc)
                    {
                        case 0:
                            strTableShow = CommandInfo["Ebrowse1"].ToString();
                            strTableShow = strTableShow.Replace("{0}:0", "{0}");
                            strTableShow = String.Format(strTableShow, GetStringBrowseTks_du().Rows[0]["vbrowse1"].ToString());
                            break;
                        case 1:
                            strTableShow = CommandInfo["Ebrowse2"].ToString();
                            strTableShow = strTableShow.Replace("{0}:0", "{0}");
                            strTableShow = String.Format(strTableShow, GetStringBrowseTks_du().Rows[0]["vbrowse2"].ToString());
                            break;
                    }
                    break;
            }
            // Any mau_bc other than 0 or 1 returns an empty string.
            return strTableShow;
        }

        /// <summary>
        /// Loads the contra account list. stt and search are row numbers in the order the database
        /// returns the rows.
        /// </summary>
        private static DataTable GetTks_du()
        {
            string where = string.Empty;
            if (ttqd.Equals("TT133")) where = " WHERE ten_in != '641'";  
            DataTable dt = null;
            try
            {
                SqlCommand cmd;
                // Only the default table name gets this numbered query. Any other name selects all
                // columns as stored.
                if (TableTk_du.Equals("dmtkdusnkc"))
                    cmd = new SqlCommand(
                    "SELECT ROW_NUMBER() OVER(ORDER BY (SELECT 1)) stt," +
                    "ten_in,ten_in2,tk_du," +
                    "ROW_NUMBER() OVER(ORDER BY (SELECT 1)) search " +
                    "FROM " + TableTk_du + where);
                else
                    cmd = new SqlCommand("select * from " + TableTk_du);

                dt = SysObj.ExcuteReader(cmd).Tables[0];

            }
            catch (SqlException e) { ErrorLog.CatchMessage(e); }
            // If a SqlException occurs, it is logged and null is returned.
            return dt;
        }

        /// <summary>
        /// Joins the trimmed tk_du values with ", ". For example, accounts 111 and 112 give "111,
        /// 112"; an empty list gives "".
        /// </summary>
        private static string GetStringTks_du()
        {
            string chuoi = "";
            if (DtTk_du.Rows.Count > 0)
            {
                chuoi = chuoi + DtTk_du.Rows[0]["tk_du"].ToString().Trim();
                for (int i = 1; i < DtTk_du.Rows.Count; i++)
                {
                    chuoi = chuoi + ", " + DtTk_du.Rows[i]["tk_du"].ToString().Trim();
                }
            }
            return chuoi;
        }

        /// <summary>
        /// Returns a one-row table holding two field lists. vbrowse1 lists the amount columns and
        /// vbrowse2 the foreign currency columns, each with one column per account and a label
        /// built from ten_in.
        /// </summary>
        private static DataTable GetStringBrowseTks_du()
        {
            DataTable dt = new DataTable();
            DataColumn column1 = new DataColumn("vbrowse1");
            DataColumn column2 = new DataColumn("vbrowse2");
            string vbrowse1 = "";
            string vbrowse2 = "";
            // The two templates differ only in n0 versus n1. For example, a first account with
            // ten_in 111 in Vietnamese gives "columnName1:s:n0:130:h=Ghi nợ tk 111".
            string _tmp1 = ":s:n0:130:h=";
            string _tmp2 = ":s:n1:130:h=";

            // With no accounts, both lists stay empty.
            if (DtTk_du.Rows.Count > 0)
            {
                vbrowse1 = vbrowse1 + "columnName1";
                vbrowse1 = vbrowse1 + _tmp1;
                vbrowse1 = vbrowse1 + (M_LAN == "V" ? "Ghi nợ tk " : "Debit Account ") + DtTk_du.Rows[0]["ten_in"].ToString().Trim();

                vbrowse2 = vbrowse2 + "columnName1_nt";
                vbrowse2 = vbrowse2 + _tmp2;
                vbrowse2 = vbrowse2 + (M_LAN == "V" ? "Ghi nợ n.tệ tk " : "FC Debit Account ") + DtTk_du.Rows[0]["ten_in"].ToString().Trim();

                for (int i = 1; i < DtTk_du.Rows.Count; i++)
                {
                    vbrowse1 = vbrowse1 + ";columnName" + (i + 1).ToString();
                    vbrowse1 = vbrowse1 + _tmp1;
                    vbrowse1 = vbrowse1 + (M_LAN == "V" ? "Ghi nợ tk " : "Debit Account ") + DtTk_du.Rows[i]["ten_in"].ToString().Trim();

                    vbrowse2 = vbrowse2 + ";columnName" + (i + 1).ToString() + "_nt";
                    vbrowse2 = vbrowse2 + _tmp2;
                    vbrowse2 = vbrowse2 + (M_LAN == "V" ? "Ghi nợ n.tệ tk " : "FC Debit Account ") + DtTk_du.Rows[i]["ten_in"].ToString().Trim();
                }
            }
            column1.DefaultValue = vbrowse1;
            column2.DefaultValue = vbrowse2;
            dt.Columns.Add(column1);
            dt.Columns.Add(column2);
            DataRow dr = dt.NewRow();
            dt.Rows.Add(dr);
            return dt;
        }

        /// <summary>
        /// Reads the opening debit and credit accounts of the 'NKC' journal row. If a SqlException
        /// occurs, it is logged and null is returned.
        /// </summary>
        private static DataRow GetTk_No_Co()
        {
            DataRow dr = null;
            try
            {
                SqlCommand cmd = new SqlCommand("select tk_no, tk_co from dmnkc where ma_nkc=@ma_nkc");
                cmd.Parameters.Add("@ma_nkc", SqlDbType.VarChar).Value = "NKC";
                dr = SysObj.ExcuteReader(cmd).Tables[0].Rows[0];
            }
            catch (SqlException e) { ErrorLog.CatchMessage(e); }
            return dr;

        }

        /// <summary>
        /// Saves both account lists to the 'NKC' row. A SqlException is logged and not rethrown.
        /// </summary>
        private static void UpdateTk_No_Co(string Tks_no, string Tks_co)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("update dmnkc set tk_no=@tk_no, tk_co=@tk_co where ma_nkc=@ma_nkc");
                cmd.Parameters.Add("@tk_no", SqlDbType.VarChar).Value = Tks_no;
                cmd.Parameters.Add("@tk_co", SqlDbType.VarChar).Value = Tks_co;
                cmd.Parameters.Add("@ma_nkc", SqlDbType.VarChar).Value = "NKC";
                SysObj.ExcuteNonQuery(cmd);
            }
            catch (SqlException e) { ErrorLog.CatchMessage(e); }
        }

        /// <summary>
        /// Runs the same query as GetTks_du and returns the tk_du values as one ", "-separated
        /// string, or "" when there are no rows.
        /// </summary>
        public static string GetTk_du()
        {
            string where = string.Empty;
            if (ttqd.Equals("TT133")) where = " WHERE ten_in != '641'";  
            SqlCommand cmd = new SqlCommand(
                    "SELECT ROW_NUMBER() OVER(ORDER BY (SELECT 1)) stt," +
                    "ten_in,ten_in2,tk_du," +
                    "ROW_NUMBER() OVER(ORDER BY (SELECT 1)) search " +
                    "FROM dmtkdusnkc" + where);
            DataSet ds = SysObj.ExcuteReader(cmd);
            if (ds.Tables[0].Rows.Count == 0) return "";
            else
            {
                string sumChuoi = string.Join(", ",ds.Tables[0].Rows
                .Cast<DataRow>()
                .Select(x => x["tk_du"].ToString().Trim()).ToArray());
                return sumChuoi;
            }
        }

    }

    /// <summary>
    /// A bindable account item for a check list. It notifies only changes to IsChecked.
    /// </summary>
    public class AccountViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Nullable so a binding can show an indeterminate state. It starts unchecked.
        /// </summary>
        private bool? _isChecked = false;

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Setting the same value again raises no notification.
                if (value == _isChecked) return;
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// This and the properties below are plain storage and raise no change notification.
        /// </summary>
        private string _tk;
        public string tk
        {
            get { return _tk; }
            set { _tk = value; }
        }
        private string _tk_tmp;
        public string tk_tmp
        {
            get { return _tk_tmp; }
            set { _tk_tmp = value; }
        }
        private string _tk_me;
        public string tk_me
        {
            get { return _tk_me; }
            set { _tk_me = value; }
        }
        private string _ten_tk;
        public string ten_tk
        {
            get { return _ten_tk; }
            set { _ten_tk = value; }
        }
        private string _ten_tk2;
        public string ten_tk2
        {
            get { return _ten_tk2; }
            set { _ten_tk2 = value; }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }


}

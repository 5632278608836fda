/*
 * Runs a report. Run reads the system options and the menu command record, then opens a filter
 * form. CallGridReport executes the first stored procedure of the command, groups the detail table
 * and shows it in a browse grid. Grid keys reuse the stored dates and condition: F5 and F9 run the
 * second and third procedures for the selected item's details or chart, CTRL_R reruns the shared
 * SqlCommand, F11 regroups and filters by amount from a saved copy of the detail rows, and F7
 * previews a print copy. State lives in static fields, so CallGridReport with isFirstLoad true
 * must run before any grid key handler.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Windows.Controls.Primitives;

using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using Infragistics.Windows.DataPresenter;
using System.Diagnostics;
using JalroTra;
namespace SOTH7
{
    /// <summary>
    /// Run from here
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Menu command record that supplies the title (bar/bar2), the '|'-separated store_proc
        /// names, the parameter list of document codes, the browse layouts and rep_file. If it is
        /// null, Run shows nothing.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// Ngày chứng từ
        /// </summary>
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_IP_SL;
        public static string M_IP_GIA;
        public static string M_IP_GIA_NT;
        /// <summary>
        /// Đơn vị tiền tệ
        /// </summary>
        public static string M_ma_nt0;
        /// <summary>
        /// After each load Tables[0] is renamed tbtong and Tables[1] tbDetail. The grid, F11 and
        /// Print all work on this set.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Set to 1 or 2 from kindReport once the first load has run. It picks the browse layouts
        /// in fieldShow and is handed to the report manager.
        /// </summary>
        public static int kindStyleReport = -1;
        public static DataSet dsBieuDo = new DataSet();
        public static string Title = "";
        public static string TableList = "v_SOTH7";
        /// <summary>
        /// Shared by the first load and by refresh. The parameters added on the first load stay on
        /// it, so CTRL_R re-executes exactly that call.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        public static string M_MA_DVCS = string.Empty;
        public static string Parameter = string.Empty;

        static FrmFilter _Form;
        static FormBrowse oBrowse;
        static FormBrowse oBrowse_detail;
        public static DataTable DtGroupInfo = null;
        /// <summary>
        /// Last options confirmed in the F11 dialog, passed back into it so the next F11 starts
        /// from them.
        /// </summary>
        public static DataTable GroupSelected = null;
        /// <summary>
        /// Detail rows as they stood after the grouping pass of the last load or refresh. F11
        /// filters from this copy, so each new amount range starts from that data rather than the
        /// last filtered result.
        /// </summary>
        static DataTable tbDetailOriginal = null;
        /// <summary>
        /// Amount columns passed to InsertListGroup as the sum fields on every grouping pass.
        /// </summary>
        static string SumFields = "tien_nt1;tien_nt2;tien_nt;tien1;tien2;tien";
        /// <summary>
        /// Kept by CallGridReport so that refresh, the detail view (F5) and the chart (F9) reuse
        /// the same period and condition.
        /// </summary>
        public static DateTime g_ngay_ct1;
        public static DateTime g_ngay_ct2;
        public static DateTime g_ngay_ct3;
        public static DateTime g_ngay_ct4;
        public static bool g_kindReport;
        public static string g_strCondition=string.Empty;

        public override void Run()
        {
            // give your namespace for localization support.
            Namespace = "SOTH7";

            ////Ngoại tệ cơ bản
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            ////Ngày chứng từ
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

            // The unit code is taken from the first row only; with no rows M_MA_DVCS stays empty.
            if (SysObj.DmdvcsInfo.Rows.Count > 0)
            {
                M_MA_DVCS = SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString();
            }

            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();
            M_IP_GIA = SysObj.GetOption("M_IP_GIA").ToString();
            M_IP_GIA_NT = SysObj.GetOption("M_IP_GIA_NT").ToString();

            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

            if (CommandInfo != null)
            {
                // The title language follows M_LAN: "V" uses bar and any other value uses bar2.
                Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                _Form = new FrmFilter();
                SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                _Form.ShowDialog();
            }
        }

        /// <param name="tu_ngay">date</param>
        /// <param name="den_ngay">date</param>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay)
        {
            DataTable dt = new DataTable();
            dt.TableName = "TableInfo";
            DataColumn Tuyensinh = new DataColumn("M_ma_nt0", typeof(string));
            Tuyensinh.DefaultValue = M_ma_nt0;
            dt.Columns.Add(Tuyensinh);           

            Tuyensinh = new DataColumn("ngay_ct1", typeof(string));
            // Keeps the first 10 characters of the date's default text form. It is stored as a
            // column default so the single added row carries it.
            Tuyensinh.DefaultValue = ((DateTime)tu_ngay).ToString().Substring(0, 10);
            dt.Columns.Add(Tuyensinh);

            Tuyensinh = new DataColumn("ngay_ct2", typeof(string));
            Tuyensinh.DefaultValue = ((DateTime)den_ngay).ToString().Substring(0, 10);
            dt.Columns.Add(Tuyensinh);

            DataRow dr = dt.NewRow();
            // The row is added empty so that each column takes its DefaultValue.
            dt.Rows.Add(dr);
            return dt;
        }

        /// <param name="ngay">System.Nullable DateTime</param>
        public static string DTOC(DateTime? ngay)
        {
            // A null date gives a blank placeholder instead of a date.
            if (!ngay.HasValue) return " -  -  ";
            DateTimeFormatInfo dtfi = new CultureInfo("VI-vn").DateTimeFormat;
            // In the "dd/MM/yyyy" format, "/" stands for the culture's date separator, so setting
            // it to "-" makes the result read day-month-year with dashes.
            dtfi.DateSeparator = "-";
            return ngay.Value.ToString("dd/MM/yyyy", dtfi);
        }

        /// <summary>
        /// Lệnh gọi procedure để tạo báo cáo
        /// </summary>
        /// <param name="isFirstLoad">bool</param>
        /// <param name="ngay_ct1">DateTime</param>
        /// <param name="ngay_ct2">DateTime</param>
        /// <param name="ngay_ct3">DateTime</param>
        /// <param name="ngay_ct4">DateTime</param>
        /// <param name="strCondition">string</param>
        /// <param name="kindReport">bool</param>
        public static void CallGridReport(bool isFirstLoad, DateTime ngay_ct1, DateTime ngay_ct2, DateTime ngay_ct3, DateTime ngay_ct4, string strCondition, bool kindReport)
        {
            // Lấy danh sách mã chứng từ
            string str = CommandInfo["parameter"].ToString().Replace(" ", "");
            // Turns the parameter list into a SQL IN list: "A, B" becomes "A,B" once spaces are
            // removed, then "('A','B') ".
            str = "('" + str.Replace(",", "','") + "') ";
            // The document-code filter is appended before the condition is stored, so
            // g_strCondition already carries it.
            strCondition = strCondition + " and rtrim(ltrim(ma_ct)) in " + str;
            g_ngay_ct1 = ngay_ct1;
            g_ngay_ct2 = ngay_ct2;
            g_ngay_ct3 = ngay_ct3;
            g_ngay_ct4 = ngay_ct4;
            g_kindReport = kindReport;
            g_strCondition = strCondition;
            DataTable tb;

            if (isFirstLoad)
            {
                // Index 0 of the '|'-separated store_proc names is the summary procedure; F5 uses
                // index 1 and F9 uses index 2.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @ngay_ct1, @ngay_ct2, @ngay_ct3, @ngay_ct4, @condition";
                // Dates go to the procedure as yyyyMMdd strings.
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = ngay_ct1.ToString("yyyyMMdd");
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = ngay_ct2.ToString("yyyyMMdd");
                cmd.Parameters.Add("@ngay_ct3", SqlDbType.VarChar).Value = ngay_ct3.ToString("yyyyMMdd");
                cmd.Parameters.Add("@ngay_ct4", SqlDbType.VarChar).Value = ngay_ct4.ToString("yyyyMMdd");
                cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = strCondition;

                dsReport = SysObj.ExcuteReader(cmd);

                tb = dsReport.Tables[1];
                dsReport.Tables[1].TableName = "tbDetail";
                dsReport.Tables[0].TableName = "tbtong";
                tb.TableName = "tbDetail";
                // First grouping pass, with no group fields, ordered by ma_vt and summing
                // SumFields.
                SysFunc.InsertListGroup(dsReport.Tables[1], DtGroupInfo, "nh_vt", "", "ten_vt;ten_vt2", "ma_vt", SumFields);
                tbDetailOriginal = dsReport.Tables[1].Copy();
                // true maps to 1 and false maps to 2.
                kindStyleReport = kindReport == true ? 1 : 2;

                string fieldShow = StartUp.fieldShow(kindStyleReport, 0);
                // Placeholders {0} and {1} in the layout receive the first period, and {2} and {3}
                // receive the second.
                fieldShow = string.Format(fieldShow, DTOC(Convert.ToDateTime(ngay_ct1)) + " -> " + DTOC(Convert.ToDateTime(ngay_ct2)), DTOC((Convert.ToDateTime(ngay_ct1))) + " -> " + DTOC(Convert.ToDateTime(ngay_ct2)),
                    DTOC(Convert.ToDateTime(ngay_ct3)) + " -> " + DTOC(Convert.ToDateTime(ngay_ct4)), DTOC((Convert.ToDateTime(ngay_ct3))) + " -> " + DTOC(Convert.ToDateTime(ngay_ct4)));
                oBrowse = new FormBrowse(SysObj, tb.DefaultView, fieldShow);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.F11 += new FormBrowse.GridKeyUp_F11(oBrowse_F11);

                // F9 on the browse window and the toolbar button both call newButton_Click, which
                // ignores its arguments.
                oBrowse.frmBrw.KeyDown += (s, e) =>
                {
                    if (e.Key == Key.F9) newButton_Click(null, null);
                };
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                var stackPanel = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                oBrowse.SetRowColorByTag("ftag", "1", Color.FromRgb(0x00, 0x00, 0x00), true);
                // The chart button is added only when the toolbar has an element named tbReport;
                // the F9 key works either way.
                if (stackPanel != null)
                {
                    var tb_report = stackPanel as ToolBar;
                    ToolBarButton button = new ToolBarButton
                    {
                        Name = "btnF9",
                        Text = "Biểu đồ",
                        ToolTip = "F9",
                        ImagePath = "Images\\Export.png",
                        BorderBrush = System.Windows.Media.Brushes.Transparent
                    };
                    button.Click += new System.Windows.RoutedEventHandler(newButton_Click);
                    // Index 1 puts the button second among the toolbar items.
                    tb_report.Items.Insert(1, button);
                }
            }
            else
            {
                // Refresh path: it reruns cmd with the parameters from the first load and rebinds
                // the grid that is already open, instead of opening a new window.
                dsReport.Tables.Clear();

                dsReport = SysObj.ExcuteReader(cmd);

                // As on the first load, the grid is rebound to the new detail table itself.
                tb = dsReport.Tables[1];
                dsReport.Tables[1].TableName = "tbDetail";
                dsReport.Tables[0].TableName = "tbtong";
                tb.TableName = "tbDetail";
                SysFunc.InsertListGroup(dsReport.Tables[1], DtGroupInfo, "nh_vt", "", "ten_vt;ten_vt2", "ma_vt", SumFields);
                tbDetailOriginal = dsReport.Tables[1].Copy();
                oBrowse.frmBrw.oBrowse.DataSource = tb.DefaultView;
                // Summary definitions are cleared before UpdateSumaryFields so the totals are set
                // up again for the new table.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();

            }
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "SOTH7_1";
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());                
                // Modal call, so the filter form is closed only after the browse window is
                // dismissed.
                oBrowse.ShowDialog();
                _Form.Close();
            }
            
        }

        private static void oBrowse_F11(object sender, EventArgs e)
        {
            // The constructor copies GroupSelected, so cancelling the dialog leaves the saved
            // options untouched.
            SOTH7F10 frm = new SOTH7F10(GroupSelected);
            frm.DisplayLanguage = M_LAN;
            SysFunc.LoadIcon(frm);
            frm.Title = SysFunc.Cat_Dau(frm.Title);
            try
            {
                // If the dialog is not confirmed with OK, the handler stops here without
                // regrouping.
                if (frm.ShowDialog() == false) return;

                GroupSelected = frm.DataOption.Copy();

                // The group list from dmnhvt is read once and kept for later passes.
                if (DtGroupInfo == null)
                {
                    SqlCommand cmd = new SqlCommand("Select loai_nh, ma_nh, ten_nh, ten_nh2 from dmnhvt");
                    DtGroupInfo = SysObj.ExcuteReader(cmd).Tables[0];
                }

                string allField = "";
                string orderField = "";
                int isGrp1, isGrp2, isGrp3;
                int iSortby = 0;
                // A group value that fails to parse counts as 0, which means no grouping.
                int.TryParse(frm.DataOption.Rows[0]["group1"].ToString(), out isGrp1);
                int.TryParse(frm.DataOption.Rows[0]["group2"].ToString(), out isGrp2);
                int.TryParse(frm.DataOption.Rows[0]["group3"].ToString(), out isGrp3);
                int.TryParse(frm.DataOption.Rows[0]["sortby"].ToString(), out iSortby);

                // Nonzero group values are joined with ";" in order. For example, group1 "2",
                // group2 "0" and group3 "3" give allField "2;3".
                if (isGrp1 != 0) allField = allField + (allField == "" ? "" : ";") + frm.DataOption.Rows[0]["group1"].ToString();
                if (isGrp2 != 0) allField = allField + (allField == "" ? "" : ";") + frm.DataOption.Rows[0]["group2"].ToString();
                if (isGrp3 != 0) allField = allField + (allField == "" ? "" : ";") + frm.DataOption.Rows[0]["group3"].ToString();
                // sortby 0 orders by item name in the current language, 1 by ma_vt, 2 by so_luong
                // and 3 by tien. Any other value leaves orderField empty.
                switch (iSortby)
                {
                    case 0:
                        orderField = (M_LAN == "V" ? "ten_vt" : "ten_vt2");
                        break;
                    case 1:
                        orderField = "ma_vt";
                        break;
                    case 2:
                        orderField = "so_luong";
                        break;
                    case 3:
                        orderField = "tien";
                        break;
                }
                //Loc theo so tien
                string filter = GetFilter(frm.DataOption);
                Debug.WriteLine(filter);

                // Filtering the saved copy lets a wider range bring back rows that an earlier F11
                // removed. An empty filter selects every row.
                DataRow[] drRows = tbDetailOriginal.Select(filter);
                dsReport.Tables[1].Rows.Clear();
                // CopyToDataTable throws on an empty sequence, so when no row matches, the detail
                // table is left empty.
                if (drRows.Any())
                    dsReport.Tables[1].Merge(drRows.CopyToDataTable());
                // The grid is bound to this same table, so it shows the regrouped rows without
                // rebinding.
                SysFunc.InsertListGroup(dsReport.Tables[1],
                                        DtGroupInfo,
                                        "nh_vt",
                                        allField,
                                        "ten_vt;ten_vt2",
                                        orderField,
                                        SumFields);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        private static string ToS(object value, string format)
        {
            // Null or DBNull gives an empty string; any other value must be a boxed decimal.
            if (value == null || value is DBNull) return "";
            return ((Decimal)value).ToString(format);
        }
        private static string ToS(object value)
        {
            // Null or DBNull gives "0", which GetFilter reads as no bound. The invariant culture
            // keeps "." as the decimal point in the Select expression.
            if (value == null || value is DBNull) return "0";
            return ((Decimal)value).ToString(CultureInfo.InvariantCulture);
        }
        private static Decimal ToDec(object value)
        {
            // Null or DBNull counts as 0; any other value must be a boxed decimal.
            if (value == null || value is DBNull) return 0;
            return (Decimal)value;
        }

        /// <summary>
        /// Builds the amount-range expression for DataTable.Select. For example, tien1 1000 and
        /// tien2 DBNull give " and tien &gt;= 1000", and Substring(5) strips the leading " and " to
        /// leave "tien &gt;= 1000". A bound of exactly 0 is treated like an empty one.
        /// </summary>
        private static string GetFilter(DataTable DataOption)
        {
            string filter = "";
            string tien;
            tien = ToS(DataOption.Rows[0]["tien1"]).Trim();
            Debug.WriteLine(tien);
            if (tien != "0")
                filter += " and tien >= " + tien;
            tien = ToS(DataOption.Rows[0]["tien2"]).Trim();
            if (tien != "0")
                filter += " and tien <= " + tien;

            if (filter.Length > 0)
                return filter.Substring(5);
            return "";
        }

        private static void newButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only a data record can be charted; group or summary rows end the handler here.
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;

                string row_id = string.Empty;

                DataRecord activeDRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
                if (activeDRecord == null) return;


                if (activeDRecord != null)
                {
                    row_id = activeDRecord.Cells["ma_vt"].Value.ToString().Trim();
                }

                DataSet dsInfo = new DataSet();
                SqlCommand cmd = new SqlCommand();

                // Calls the third procedure of store_proc with the stored period and condition
                // plus the selected ma_vt.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[2] + " @ngay_ct1, @ngay_ct2, @ngay_ct3, @ngay_ct4, @condition, @ma_vt";
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = g_ngay_ct1.ToString("yyyyMMdd");
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = g_ngay_ct2.ToString("yyyyMMdd");
                cmd.Parameters.Add("@ngay_ct3", SqlDbType.VarChar).Value = g_ngay_ct3.ToString("yyyyMMdd");
                cmd.Parameters.Add("@ngay_ct4", SqlDbType.VarChar).Value = g_ngay_ct4.ToString("yyyyMMdd");
                cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = g_strCondition;
                cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar, 50).Value = row_id.Trim();
                // The result is kept in the public static dsBieuDo, which is assigned before the
                // chart window is created.
                dsBieuDo = SysObj.ExcuteReader(cmd);

                ShowBD frm = new ShowBD();
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // With isFirstLoad false, the handler reruns the stored command and rebinds the open
            // grid.
            CallGridReport(false,g_ngay_ct1 ,g_ngay_ct2,g_ngay_ct3,g_ngay_ct4,g_strCondition, g_kindReport);
        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;

                string row_id = string.Empty;
                string mavt = "";
                DataRecord activeDRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
                if (activeDRecord == null) return;


                if (activeDRecord != null)
                {
                    // The item name used in the title follows the language: ten_vt for "V" and
                    // ten_vt2 otherwise.
                    row_id = activeDRecord.Cells["ma_vt"].Value.ToString().Trim();
                    if (M_LAN == "V")
                        mavt = activeDRecord.Cells["ten_vt"].Value.ToString().Trim();
                    else mavt = activeDRecord.Cells["ten_vt2"].Value.ToString().Trim();
                }

                DataSet dsInfo = new DataSet();
                SqlCommand cmd = new SqlCommand();

                // The second procedure of store_proc returns the detail rows of the selected item.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @ngay_ct1, @ngay_ct2, @ngay_ct3, @ngay_ct4, @condition, @ma_vt";
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = g_ngay_ct1.ToString("yyyyMMdd");
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = g_ngay_ct2.ToString("yyyyMMdd");
                cmd.Parameters.Add("@ngay_ct3", SqlDbType.VarChar).Value = g_ngay_ct3.ToString("yyyyMMdd");
                cmd.Parameters.Add("@ngay_ct4", SqlDbType.VarChar).Value = g_ngay_ct4.ToString("yyyyMMdd");
                cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = g_strCondition;

                cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar, 50).Value = row_id.Trim();
                dsInfo = SysObj.ExcuteReader(cmd);



                // Uses layout part 1 of the same browse setting that kindStyleReport chooses.
                oBrowse_detail = new FormBrowse(SysObj, dsInfo.Tables[0].DefaultView, fieldShow(kindStyleReport, 1));


                oBrowse_detail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                string prefix = "Chi tiet phat sinh cua ";

                // Only "E" switches the title prefix to English; any other language keeps the
                // Vietnamese prefix.
                if (M_LAN.Equals("E")) prefix = "Details of ";
                oBrowse_detail.frmBrw.Title = prefix + row_id + " - " + SysFunc.Cat_Dau(mavt);
                oBrowse_detail.frmBrw.LanguageID = "SOTH7_2";

                oBrowse_detail.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        private static void Print()
        {
            DataSet dsPrint = new DataSet();
            // Copy taken so the changes below for the printout leave dsReport, which the grid
            // shows, untouched.
            dsPrint = dsReport.Copy();
            // The print copy drops the second row of tbtong, so that table must hold at least two
            // rows.
            dsPrint.Tables["tbtong"].Rows.RemoveAt(1);

            SmReport.ReportManager rpm = new SmReport.ReportManager(SysObj, StartUp.CommandInfo["rep_file"].ToString(), kindStyleReport);
            // The print copy is passed by reference together with the visible grid, for its
            // tbDetail table.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsPrint, "tbDetail");

            rpm.Preview(dsPrint);

            // Releases the print copy, which holds the row removal and what DSCopyWithFilter
            // changed.
            SysFunc.ResetFilter(ref dsPrint, "tbDetail");
            dsPrint.Clear();
            dsPrint.Dispose();
        }

        /// <param name="kindReport">int</param>
        /// <param name="isDetail">int</param>
        public static string fieldShow(int kindReport, int isDetail)
        {
            string result = string.Empty;
            string[] values = new string[2];

            // The language comes from the M_LAN option in upper case: "V" reads the Vbrowse
            // columns and any other value reads the Ebrowse ones.
            string language = SysObj.GetOption("M_LAN").ToString().ToUpper();

            switch (language)
            {
                case "V":
                    // kindReport 1 or 2 picks browse1 or browse2, and any other value returns an
                    // empty string. Each setting holds two layouts split by '|': index 0 is for
                    // the main grid and index 1 for the F5 detail grid, so the detail layout needs
                    // the '|' to be present.
                    switch (kindReport)
                    {
                        case 1:
                            values = CommandInfo["Vbrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                result = values[0];
                            }
                            else
                            {
                                result = values[1];
                            }
                            break;
                        case 2:
                            values = CommandInfo["Vbrowse2"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                result = values[0];
                            }
                            else
                            {
                                result = values[1];
                            }
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 1:
                            values = CommandInfo["Ebrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                result = values[0];
                            }
                            else
                            {
                                result = values[1];
                            }
                            break;
                        case 2:
                            values = CommandInfo["Ebrowse2"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                result = values[0];
                            }
                            else
                            {
                                result = values[1];
                            }
                            break;
                    }
                    break;
            }

            return result;
        }

        /// <param name="value">object</param>
        /// <returns>Decimal</returns>
        static decimal DecimalTryParse(object value)
        {
            // A null value, or text that fails to parse, gives 0, because TryParse sets the result
            // to 0 on failure.
            decimal result = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out result);
            return result;
        }
    }
}

/*
 * Runs a date-range report screen driven by command settings for one menu id. Run loads those
 * settings and the number formats, then shows the Colsxth2Loc dialog. CallGridVoucher, first
 * called with isFirstLoad true, runs the command's stored procedure and shows its second result
 * table in a FormBrowse grid, with a totals row read from the first table. In that grid, F5 opens
 * a detail grid over the third table for the active row, F7 previews a report and Ctrl+R runs the
 * query again. All state is held in static fields, so Run and a first load must happen before any
 * reload or key handler.
 */
using System;
using System.Data;
using JalroTra;
using SM = LorlaNor.SM;
using LorlaNor.SM.FormBrowse;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Diagnostics;
using SmReport;
using System.Linq;
namespace COLSXTH2
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Replaced on every load; it holds tbTongDorsarel, tbMain and tbDetail from the procedure,
        /// plus dtInfo as a fourth table.
        /// </summary>
        public static DataSet dsColsxth2 = new DataSet();

        public override void Run()
        {
            Namespace = "COLSXTH2";
            // This row supplies store_proc, rep_file, the bar/bar2 titles and the Vbrowse/Ebrowse
            // layout columns used throughout the class.
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
            M_ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");

            // These are format strings for decimal.ToString; the totals row formats tien with
            // M_IP_TIEN and tien_nt with M_IP_TIEN_NT.
            M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            // Without command info for the menu id there is nothing to run. Outside ZalnoVel the
            // application shuts down.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length <= 0)
            {
                if (Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel") == false) System.Windows.Application.Current.Shutdown(); return;
            }
            loc = new Colsxth2Loc();
            // Uses the bar column when M_LAN is "V" and bar2 otherwise; the grid titles follow the
            // same rule.
            loc.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString()));
            loc.ShowDialog();
            // Reached after the dialog closes, so the process ends together with the dialog unless
            // it runs inside ZalnoVel.
            if (Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel") == false) System.Windows.Application.Current.Shutdown();
        }

        public static void CallGridVoucher(bool isFirstLoad, object StartDate, object EndDate, int KindReport, string _advance)
        {
            decimal totalTien, totalTien_nt;
            
            if (isFirstLoad)
            {
                
                // Convert.ToDateTime throws on a value that cannot be converted and gives
                // DateTime.MinValue for null.
                System.DateTime dBeginDate = Convert.ToDateTime(loc.txtNgay_ct1.Value);
                System.DateTime dEndDate = Convert.ToDateTime(loc.txtNgay_ct2.Value);

                cmdQuery = new System.Data.SqlClient.SqlCommand();
                // The procedure name comes from the command row, and the three values are passed
                // by position in this order.
                cmdQuery.CommandText = "EXEC " + drCommandInfo["store_proc"].ToString() + " @Ngay_ct1, @Ngay_ct2, @Advance";
                // Both dates are sent as eight-digit year-month-day text, not as date types.
                cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", dBeginDate);
                cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", dEndDate);
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = _advance;

                // The procedure must return at least three result sets in the order totals, main
                // rows, detail rows, because the tables are renamed by index.
                dsColsxth2 = SysObj.ExcuteReader(cmdQuery);
                dsColsxth2.Tables[0].TableName = "tbTongDorsarel";
                dsColsxth2.Tables[1].TableName = "tbMain";
                dsColsxth2.Tables[2].TableName = "tbDetail";
                dsColsxth2.Tables.Add(dtInfo);
                

                // Stored so that F5 can later pick the detail layout that matches this main
                // layout.
                kindStyleReport = KindReport;

                // The grid shows tbMain's default view with the layout text that GetTableShow
                // returns for this report kind.
                oBrowse = new FormBrowse(SysObj, dsColsxth2.Tables[1].DefaultView, GetTableShow(kindStyleReport));
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(_browser_F5);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(_browser_F7);
                oBrowse.CTRL_R += oBrowse_CTRL_R;
                oBrowse.frmBrw.DisplayLanguage = M_LAN;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString()));
                SysFunc.LoadIcon(oBrowse.frmBrw);
                oBrowse.SetRowColorByTag("ftag", "0");
            }
            else
            {
                // A reload runs cmdQuery again, the command that the first load built.
                dsColsxth2 = SysObj.ExcuteReader(cmdQuery);

                dsColsxth2.Tables[0].TableName = "tbTongDorsarel";
                dsColsxth2.Tables[1].TableName = "tbMain";
                dsColsxth2.Tables[2].TableName = "tbDetail";
                
                // A DataTable can belong to only one DataSet, and dtInfo is still in the previous
                // one, so a copy is added.
                dsColsxth2.Tables.Add(dtInfo.Copy());

                oBrowse.frmBrw.oBrowse.DataSource = dsColsxth2.Tables[1].DefaultView;
                // The old summaries are cleared so that the totals added below replace them rather
                // than adding to them.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.frmBrw.oBrowse.UpdateLayout();
            }

            // Both totals stay 0 when the totals table has no rows.
            totalTien = 0;
            totalTien_nt = 0;
            if (dsColsxth2.Tables[0].Rows.Count > 0)
            {
                totalTien = DecimalTryParse(dsColsxth2.Tables[0].Rows[0]["t_tien"]);
                totalTien_nt = DecimalTryParse(dsColsxth2.Tables[0].Rows[0]["t_tien_nt"]);
            }

            
            // The label goes under ten_vt and the totals under tien and tien_nt; a total of 1500
            // with format "N0" shows as 1,500 under an en-US culture.
            oBrowse.AddValueSummary(new string[] { "ten_vt", "tien", "tien_nt" }, new string[] { M_LAN.Equals("V") ? "Tổng cộng:" : "Total:", totalTien.ToString(M_IP_TIEN),
                totalTien_nt.ToString(M_IP_TIEN_NT) });

            if (isFirstLoad)
            {
                // Set only on the first load, before the modal grid opens.
                oBrowse.frmBrw.LanguageID = "COLSXTH2_1";
                // ShowDialog blocks until the grid closes. The application then shuts down unless
                // it runs inside ZalnoVel.
                oBrowse.ShowDialog();
                if (Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel") == false) System.Windows.Application.Current.Shutdown(); 
                loc.Close();
            }
        }
        /// <summary>
        /// Gives 0 for null, for DBNull (whose text is empty) and for any text that does not parse;
        /// parsing uses the current culture.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal result = 0;
            if (value != null) decimal.TryParse(value.ToString(), out result);

            return result;
        }

        /// <summary>
        /// Combo value "1" maps to report kind 0 and every other value to kind 1, and the filter
        /// text comes from loc.getFilter.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int type_rep = 1;
            if (loc.cbMau_bc.Value.ToString() == "1")
            {
                type_rep = 0;
            }
            CallGridVoucher(false, loc.txtNgay_ct1.Value, loc.txtNgay_ct2.Value, type_rep,loc.getFilter());
        }
        private static void _browser_F5(object sender, EventArgs e)
        {
            // The active record can be a group or summary row, so only true data records open a
            // detail grid.
            var activeRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if ((activeRecord != null) && (activeRecord.RecordType == RecordType.DataRecord))
            {
                string stt = activeRecord.Cells["stt"].Value.ToString();
                string ma_vt = activeRecord.Cells["ma_vt"].Value.ToString().Trim();
                string ma_sp = activeRecord.Cells["ma_sp"].Value.ToString().Trim();
                string ten_vt = "";
                if (M_LAN == "V")
                    ten_vt = activeRecord.Cells["ten_vt"].Value.ToString().Trim();
                else
                    ten_vt = activeRecord.Cells["ten_vt2"].Value.ToString().Trim();
                // Rows whose stt is empty or "0" open no detail grid.
                if (string.IsNullOrEmpty(stt) || stt.ToString().Trim().Equals("0"))
                {
                    return;
                }

                // Lọc lấy dữ liệu chi tiết theo vật tư và sản phẩm
                if (M_LAN == "V")
                    dsColsxth2.Tables[2].DefaultView.RowFilter = string.Format("ma_vt like '{0}' and ma_sp like '{1}'", ma_vt.Replace("'", "''"), ma_sp.Replace("'", "''"));
                else
                    dsColsxth2.Tables[2].DefaultView.RowFilter = string.Format("ma_vt like '{0}' and ma_sp like '{1}'", ma_vt.Replace("'", "''"), ma_sp.Replace("'", "''"));

                // The filter set above stays on tbDetail's default view, which this grid shows;
                // quotes in the codes are doubled so the filter expression stays valid.
                oBrowseDetail = new FormBrowse(SysObj, dsColsxth2.Tables[2].DefaultView, GetDetailTableShow(kindStyleReport));
                if (M_LAN == "V")
                    oBrowseDetail.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Chi tiết phát sinh của " + ma_vt.Trim()+ " - "+ ten_vt.Trim());
                else
                    oBrowseDetail.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Details arising from: " + ma_vt.Trim() + " - " + ten_vt.Trim());
                oBrowseDetail.frmBrw.LanguageID = "COLSXTH2_2";
                // Modal, so F5 cannot open a second detail grid while one is showing.
                oBrowseDetail.ShowDialog();
                
            }
        }


        private static void _browser_F7(object sender, EventArgs e)
        {
            // The report file name comes from the rep_file column of the command row.
            ReportManager reporter = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());
            // DSCopyWithFilter takes the grid, the data set by reference and the index 1, which is
            // tbMain's position, and the preview then receives the data set.
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsColsxth2, 1);
            reporter.Preview(dsColsxth2);
        }

        /// <summary>
        /// Picks Vbrowse1/Vbrowse2 when the M_LAN option is "V" (in any case), otherwise
        /// Ebrowse1/Ebrowse2, and keeps the text before the first '|'; "A|B" gives "A". Any kind
        /// other than 0 or 1 gives an empty string.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string showText = string.Empty;
            string maLan = SysObj.GetOption("M_LAN").ToString().ToUpper();

            switch (maLan)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 0: showText = drCommandInfo["Vbrowse1"].ToString().Split('|')[0]; break;
                        case 1: showText = drCommandInfo["Vbrowse2"].ToString().Split('|')[0]; break;
                    }
                    break;

                default:
                    switch (KindReport)
                    {
                        case 0: showText = drCommandInfo["Ebrowse1"].ToString().Split('|')[0]; break;
                        case 1: showText = drCommandInfo["Ebrowse2"].ToString().Split('|')[0]; break;
                    }
                    break;
            }

            return showText;
        }
        /// <summary>
        /// Same choice as GetTableShow but keeps the text after the first '|'; "A|B" gives "B". A
        /// layout string with no '|' makes the index 1 lookup throw IndexOutOfRangeException.
        /// </summary>
        public static string GetDetailTableShow(int KindReport)
        {
            string showText = string.Empty;
            string maLan = SysObj.GetOption("M_LAN").ToString().ToUpper();

            switch (maLan)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 0: showText = drCommandInfo["Vbrowse1"].ToString().Split('|')[1]; break;
                        case 1: showText = drCommandInfo["Vbrowse2"].ToString().Split('|')[1]; break;
                    }
                    break;

                default:
                    switch (KindReport)
                    {
                        case 0: showText = drCommandInfo["Ebrowse1"].ToString().Split('|')[1]; break;
                        case 1: showText = drCommandInfo["Ebrowse2"].ToString().Split('|')[1]; break;
                    }
                    break;
            }

            return showText;
        }


        /// <summary>
        /// "VND" holds only until Run overwrites it with the M_MA_NT0 option; a null option leaves
        /// it null.
        /// </summary>
        public static string M_ma_nt0 = "VND";
        /// <summary>
        /// Returns Fc VI/EN Caption
        /// </summary>
        public static string FcCaption
        {
            get
            {
                if (M_LAN == "V") return "Ngoại tệ";
                else return "Fc";
            }
        }

        /// <summary>
        /// With M_ma_nt0 "VND" and M_LAN "V" this reads "Mẫu VND/Ngoại tệ".
        /// </summary>
        public static string ReportTypeCaption
        {
            get
            {
                if (M_LAN == "V") return "Mẫu " + M_ma_nt0 + "/Ngoại tệ";
                else return "Report form " + M_ma_nt0 + "/Fc";
            }
        }

        public static string M_IP_SL = "";
        public static string M_IP_TIEN = "";
        public static string M_IP_TIEN_NT = "";

        /// <summary>
        /// Splits fieldList on ';', takes the part of each entry before ':' as a column name, and
        /// writes a debug line for each name the table lacks; "ma_vt:Code;xyz" reports only xyz. A
        /// null or empty table or list writes nothing.
        /// </summary>
        void Verify(DataTable data, string fieldList)
        {
            #region Process
            if (data == null || data.Columns.Count == 0) return;
            if (fieldList == null || fieldList.Length == 0) return;
            string[] fields = fieldList.Split(";".ToCharArray());
            string[] bits;
            string field;
            DataColumnCollection cols = data.Columns;

            #region Iterator
            for (int i = 0; i < fields.Length; i++)
            {
                field = fields[i];
                bits = field.Split(":".ToCharArray());
                if (cols.Contains(bits[0]) == false)
                    System.Diagnostics.Debug.WriteLine(string.Format("Column {0} is invalid.", bits[0]));
            }
            #endregion
            #endregion
        }

        /// <summary>
        /// The dialog that supplies the dates, the report-kind combo and the filter read by the
        /// load and Ctrl+R paths.
        /// </summary>
        public static Colsxth2Loc loc;
        public static DataRow drCommandInfo;
        public static FormBrowse oBrowse, oBrowseDetail;
        /// <summary>
        /// -1 until the first load stores the report kind.
        /// </summary>
        public static int kindStyleReport = -1;
        /// <summary>
        /// Built once on the first load and reused by every reload.
        /// </summary>
        public static System.Data.SqlClient.SqlCommand cmdQuery;

        /// <summary>
        /// Added to the data set on each load: the instance itself the first time, a copy on
        /// reloads.
        /// </summary>
        public static DataTable dtInfo;
    }
}

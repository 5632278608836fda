/*
 * Builds a fixed-asset report from a stored procedure and shows it in a browse grid with keyboard
 * actions. Run loads options and the menu's command row into static fields, then opens the modal
 * filter form FrmLoc. CallGridReport stores the chosen period and condition, runs the procedure
 * and, on first load, builds the browse and blocks in it; on later loads it only rebinds the
 * existing grid. The key handlers reuse that static state: Ctrl+L reopens the filter form, Ctrl+R
 * reruns with the saved period, F5 shows one asset's detail rows and F7 prints with totals. Run
 * must finish before any of these, since they all read commandInfo.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;

using JalroTra;

using SmReport;
using LorlaNor;
using LorlaNor.SM.FormBrowse;

using SmErrorLib;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SysLib;

namespace FXBCGIAM
{
    class StartUp : JalroTra.StartupBase
    {
        public static string M_IP_TIEN;
        #region "KHAI BAO BIEN CUC BO"
        /// <summary>
        /// Holds the procedure result with its first table renamed tbDetail, plus tbInfo; a fresh
        /// DataSet replaces it on every load.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static string tableList = "v_FXBCGIAM";
        static SqlCommand cmd = new SqlCommand();
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse, oBrowse_ct;
        public static FrmLoc _frmLoc;
        /// <summary>
        /// While false, the filter form's Closing handler hides the form instead of closing it; it
        /// becomes true only after the browse dialog returns.
        /// </summary>
        private static bool browseClosed;
        /// <summary>
        /// One-row table with the year and the two periods, added to dsReport so the report file
        /// can show them.
        /// </summary>
        public static DataTable tbInfo = new DataTable();
        /// <summary>
        /// 1 for the style chosen when kindReport is true, 2 otherwise; -1 until the first load.
        /// fieldShow uses it to pick the column list.
        /// </summary>
        public static int kindStyleReport = -1;
        public static string[] Parameters = null;
        public static int g_nam = 0, g_tuky = 0, g_denky = 0;
        public static string g_ma_bp = "", g_ma_tg_ts = "";
        /// <summary>
        /// "1" keeps every column; "2" or any other value drops ma_cc, and "3" also drops ma_bpcc
        /// (see fieldShow).
        /// </summary>
        public static string g_Nhom = "0", g_Chitietsl = "1";
        public static string g_strCondition = String.Empty;
        public static DataRow commandInfo;        
        public static string M_ma_nt0;
        public static DateTime M_NGAY_KY1;
        #endregion

        /// <summary>
        /// hiển thị form thống kê
        /// </summary>
        public override void Run()
        {
            Namespace = "FXBCGIAM";

            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                Parameters = commandInfo["parameter"].ToString().Trim().Split(';');

                // The columns are added only here, so Run is expected to run once per process; a
                // second call would add duplicate column names and throw.
                tbInfo.Columns.Add("Nam");
                tbInfo.Columns.Add("TuKy", typeof(string));
                tbInfo.Columns.Add("DenKy", typeof(string));
                tbInfo.TableName = "tbInfo";

                //gọi form điều kiện theo dõi

                if (commandInfo != null)
                {
                    _frmLoc = new FrmLoc();
                    browseClosed = false;
                    // Language "V" takes the title from the "bar" column, any other language from
                    // "bar2".
                    _frmLoc.Title = M_LAN.ToString().Equals("V") ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Runs the report for year nam, periods tuky to denky and the extra SQL condition, and
        /// either creates the browse (isFirstLoad) or refreshes the open one.
        /// </summary>
        public static void CallGridReport(bool isFirstLoad, int nam, int tuky, int denky, string strCondition, bool kindReport)
        {

            g_nam = nam;
            g_tuky = tuky;
            g_denky = denky;
            g_strCondition = strCondition;
            // A new command each call, so parameters from the previous run are not added a second
            // time.
            cmd = new SqlCommand();
             cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @nam, @tuky, @denky,@ma_bp, @ma_tg_ts, @Nhom, @Chitietsl, @condition";
            // Numbers are sent as strings; the year is cut to 4 characters and each period to 2.
            cmd.Parameters.Add("@nam", SqlDbType.VarChar, 4).Value = nam.ToString().Trim();
            cmd.Parameters.Add("@tuky", SqlDbType.VarChar, 2).Value = tuky.ToString().Trim();
            cmd.Parameters.Add("@denky", SqlDbType.VarChar, 2).Value = denky.ToString().Trim();
            cmd.Parameters.Add("@ma_bp", SqlDbType.VarChar).Value = g_ma_bp;
            cmd.Parameters.Add("@ma_tg_ts", SqlDbType.VarChar).Value = g_ma_tg_ts;

            cmd.Parameters.Add("@Nhom", SqlDbType.VarChar).Value = g_Nhom;
            cmd.Parameters.Add("@Chitietsl", SqlDbType.VarChar).Value = g_Chitietsl;
            cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = strCondition; 
            kindStyleReport = kindReport ? 1 : 2;

            string strFieldShow = fieldShow(kindStyleReport, 0);

            tbInfo.Rows.Clear();
            // Periods are zero-padded, e.g. tuky 3 and denky 12 become "03" and "12".
            tbInfo.Rows.Add(new object[] { nam, String.Format("{0:00}", tuky), String.Format("{0:00}", denky) });
            DataTable tb;
            if (isFirstLoad)
            {
                // gọi store lấy data
                dsReport = SysObj.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbDetail";
                // The grid is bound to a copy, so the rows it shows are separate from dsReport's
                // tbDetail.
                tb = dsReport.Tables[0].Copy();
                // tbInfo itself is added here; a DataTable can belong to only one DataSet, which
                // is why later loads add a copy instead.
                dsReport.Tables.Add(tbInfo);

                oBrowse = new FormBrowse(SysObj, tb.DefaultView, strFieldShow); // gọi form Browse
                oBrowse.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7); // Print
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                 oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);   //Filter
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = M_LAN.ToString().Equals("V") ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
                // Rows whose tag is "0" are coloured differently; F7 totals only rows tagged "1".
                oBrowse.SetRowColorByTag("tag", "0");
            }
            else
            {
                dsReport = SysObj.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbDetail";
                tb = dsReport.Tables[0].Copy();
                dsReport.Tables.Add(tbInfo.Copy());
                //browse tổng hợp
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, strFieldShow, tb);
                oBrowse.DataGrid.FieldLayouts.Add(fl);
                SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, strFieldShow);
                oBrowse.DataGrid.DataSource = tb.DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }

            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "FXBCGIAM_1";
                // ShowDialog blocks until the browse closes; only then is browseClosed set so the
                // filter form's Close is no longer cancelled.
                oBrowse.ShowDialog();
                browseClosed = true;
                _frmLoc.Close();
            }
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Tells the filter form that applying it should refresh the open browse rather than
            // create a new one.
            _frmLoc.isFirstLoad = false;

            _frmLoc.Visibility = Visibility.Visible;
            // Focus is deferred at background priority so it runs after the form is shown again.
            _frmLoc.Dispatcher.BeginInvoke((Action)(() =>
               {

                   _frmLoc.txtNam.Focus();
               }), System.Windows.Threading.DispatcherPriority.Background);
            // While the browse is open, closing is cancelled and the form hidden, so the instance
            // can be reopened by the next Ctrl+L.
            _frmLoc.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            String tk = String.Empty;
            // With no active record tk stays empty, so the filter looks for so_the_ts = ''.
            DataRecord record = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (record != null)
            {
                tk = record.Cells["so_the_ts"].Value.ToString();
            }

            DataSet ds2 = dsReport.Copy();
            // Single quotes are doubled so a card number with a quote does not break the RowFilter
            // expression; the filter is set on a copy so dsReport's views stay unchanged.
            ds2.Tables["tbDetailF5"].DefaultView.RowFilter = String.Format("so_the_ts = '{0}'", tk.Replace("'", "''"));
            ds2.Tables["tbDetailF5"].DefaultView.Sort = "ma_nv ASC";

            // The detail window opens only when the asset has at least one row.
            if (ds2.Tables["tbDetailF5"].DefaultView.Count > 0)
            {
                oBrowse_ct = new FormBrowse(SysObj, ds2.Tables["tbDetailF5"].DefaultView, fieldShow(kindStyleReport, 1));
                oBrowse_ct.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse_ct.frmBrw.Title = (M_LAN.ToString().Equals("V") ? "TSCD: " : "Fixed assets: ") +tk;
                oBrowse_ct.frmBrw.LanguageID = "FXBCGIAM_2";
                oBrowse_ct.ShowDialog();
            }
        }
        private static decimal DecimalTryParse(object value)
        {
            decimal result = new decimal(0);
            if (value != null) decimal.TryParse(value.ToString(), out result);

            return result;
        }
        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }

        public static void oBrowse_F7(object sender, EventArgs e)
        {

            ReportManager manager = new ReportManager(SysObj, commandInfo["rep_file"].ToString(), 1);
            
            // The report is built from tbDetail as left by SysFunc.DSCopyWithFilter; ResetFilter
            // at the end is called on the same table.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");


            var dt = dsReport.Tables["tbDetail"];


            var rows = dt.Rows.Cast<DataRow>();
            // Each total sums only rows with tag "1"; values that do not parse count as 0.
            var total =                 rows.Where(a => a["tag"].ToString() == "1").Sum(x => Parsedecimal(x["nguyen_gia"], 0));
            var total_gt_da_kh =        rows.Where(a => a["tag"].ToString() == "1").Sum(x => Parsedecimal(x["gt_da_kh"], 0));
            var total_gt_cl =            rows.Where(a => a["tag"].ToString() == "1").Sum(x => Parsedecimal(x["gt_cl"], 0));

            DataRow new_rows = null;
            DataTable new_dt = new DataTable("tblTC");
            new_dt.Columns.Add("nguyen_gia", typeof(decimal));
            new_dt.Columns.Add("gt_da_kh", typeof(decimal));
            new_dt.Columns.Add("gt_cl", typeof(decimal));

            // tblTC always holds one row: it is created and added on the first print and reused on
            // later prints, in which case the table built just above is discarded.
            new_rows = new_dt.NewRow();
            new_dt.Rows.Add(new_rows);
            if (dsReport.Tables.Contains("tblTC"))
            {
                new_dt = dsReport.Tables["tblTC"];
                new_rows = new_dt.Rows[0];
            }
            else
                dsReport.Tables.Add(new_dt);

            new_rows["nguyen_gia"] = total;
            new_rows["gt_da_kh"] = total_gt_da_kh;
            new_rows["gt_cl"] = total_gt_cl;



            manager.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }

        /// <summary>
        /// A null obj returns defaultvalue by parsing its own text. A non-null value that does not
        /// parse, such as DBNull, whose text is empty, returns 0 rather than defaultvalue, because
        /// TryParse writes 0 on failure.
        /// </summary>
        public static decimal Parsedecimal(object obj, decimal defaultvalue)
        {
            decimal result = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out result);
            return result;
        }
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            var kindReport = true;
            // cbMau_bc's value must read "True" or "False", otherwise bool.Parse throws; false
            // selects report style 2.
            if (!bool.Parse(_frmLoc.cbMau_bc.Value.ToString()))
            {
                kindReport = false;
            }
            // Reuses the period and condition saved by the last CallGridReport, so only the report
            // style can change here.
            CallGridReport(false, g_nam, g_tuky, g_denky, g_strCondition, kindReport);
        }
        /// <summary>
        /// Returns the column list for the grid. Language comes from option M_LAN: "V" reads the V*
        /// columns, anything else the E* ones. Style 1 stores "main|detail" and isDetail 0 takes
        /// the part before '|'; style 2 uses one list for both.
        /// </summary>
        public static string fieldShow(int kindReport, int isDetail)
        {
            string fieldShow = string.Empty;
            string[] convert = new string[2];

            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (kindReport)
                    {
                        case 1:
                            // A value with no '|' leaves convert with one element, so isDetail 1
                            // would throw IndexOutOfRangeException.
                            convert = commandInfo["Vbrowse1"].ToString().Split(('|'));
                            if (isDetail == 0)
                            {
                                fieldShow = convert[0];
                            }
                            else
                            {
                                fieldShow = convert[1];
                            }
                            break;

                        case 2:
                            fieldShow = commandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;

                default:
                    switch (kindReport)
                    {
                        case 1:
                            convert = commandInfo["Ebrowse1"].ToString().Split(('|'));
                            if (isDetail == 0)
                            {
                                fieldShow = convert[0];
                            }
                            else
                            {
                                fieldShow = convert[1];
                            }
                            break;

                        case 2:
                            fieldShow = commandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            // Entries are separated by ';' with the field name before ':'. Example:
            // "ma_cc:A;ma_bpcc:B;ten:C" with g_Chitietsl "3" becomes "ten:C", and with "2" becomes
            // "ma_bpcc:B;ten:C".
            if (g_Chitietsl != "1")
            {
                fieldShow = string.Join(";", fieldShow.Split(';').Where(a =>
                {
                    string fieldName = a.Split(':')[0];
                    if (fieldName == "ma_cc")
                        return false;
                    if (g_Chitietsl == "3" && fieldName == "ma_bpcc")
                        return false;
                    return true;
                }).ToArray());
            }
            return fieldShow;
        }
    }
}

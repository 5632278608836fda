/*
 * Runs a report. Run reads system options and the menu's command row, then shows the filter
 * dialog. CallReport runs the stored procedure named in that row, keeps its first result table as
 * TableCT next to a one-row TableInfo in dsCovvth1, and shows TableCT in a read-only browse grid.
 * From the grid, F5 opens a detail grid for the active row through a second procedure, F7 previews
 * the printed report, Ctrl+R reruns the query in place and Ctrl+L brings the filter form back. The
 * handlers share state through static fields, so CallReport with isFirstLoad true must run before
 * any refresh, detail or print.
 */
namespace Covvth1 {
    using System;
    using System.Linq;
    using JalroTra;
    using System.Data.SqlClient;
    using System.Data;
    using SmReport;
    using SmErrorLib;
    using LorlaNor;
    using Infragistics.Windows.DataPresenter;
    using System.Windows;
    using LorlaNor.SM.FormBrowse;
    using System.Windows.Media;
    using System.Windows.Input;
    using System.Windows.Documents;

    public class StartUp : StartupBase {
        /// <summary>
        /// Holds mau_bc from the last CallReport, which is -1 until then; Ctrl+R and Print reuse
        /// it.
        /// </summary>
        private static int KindStyleReport = -1;		/* Loai bao cao = 0 | 1. */
        private static int Nhom_theo_tk_du = -1;		// nhóm theo TK đối ứng
        private static int Nhom_theo_ma_kh = -1;		// nhóm theo Mã KH
        /// <summary>
        /// Holds the no_co text from the last CallReport. Print sends "0" in its place when it is
        /// "*".
        /// </summary>
        private static string ghi_no_co = "2";
        /// <summary>
        /// Shared with Print: after a first load it holds TableInfo and TableCT, and a refresh
        /// swaps only TableCT.
        /// </summary>
        public static DataSet dsCovvth1 = new DataSet();
        public static DataRow CommandInfo;
        public static string Title = "";
        public static DateTime M_ngay_ct0; /* Ngay_ct dang lam = M_ngay_ky1 */
        public static string TableList = "v_Covvth1";
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_IP_SL;
        public static string M_IP_GIA;
        public static string M_IP_GIA_NT;
        public static string M_ma_nt0;
        /// <summary>
        /// Kept between calls: the first load adds the parameters, and a refresh only looks them up
        /// by name and sets their values.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        static DataSet dstmp = new DataSet();
        private static FrmFilter _Form;
        /// <summary>
        /// Set false in Run and true once the main browse dialog returns. The Closing handler added
        /// in oBrowse_CTRL_L reads it to choose between hiding and closing the filter form.
        /// </summary>
        private static bool browseClosed;
        private static FormBrowse oBrowse;
        /// <summary>
        /// Column list for the detail grid, taken from the fifth '|' segment of the browse
        /// definition.
        /// </summary>
        private static string strBrowseDetail = string.Empty;
        private static string strstore;
        /// <summary>
        /// Copies of the grouping flags. Only CallReport writes them.
        /// </summary>
        private static int _nhom_theo_tk_du;
        private static int _nhom_theo_ma_kh;

        /** Khoi tao cac tham so can thiet khi mo Form */
        public override void Run() {
            // Lay tham so he thong
            Namespace = "Covvth1";
            // Each option is read as text, and the text is kept in a static field.
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)(SysObj.GetSysVar("M_NGAY_KY1"));
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();
            M_IP_GIA = SysObj.GetOption("M_IP_GIA").ToString();
            M_IP_GIA_NT = SysObj.GetOption("M_IP_GIA_NT").ToString();
            // Lay thong tin menu: Dua vao MenuID duoc khai bao ben StartupBase Khi chay StartUp.Run(MenuId)
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            // Hien thi form
            if (CommandInfo != null) {
                // Takes the title from "bar", or from "bar2" when the language is not "V".
                Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                if (M_LAN != "V")
                    Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                _Form = new FrmFilter();
                browseClosed = false;
                SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                // Modal call. Run does not return until the filter form closes, which happens
                // after the main browse closes.
                _Form.ShowDialog();
            }
        }

        /// <summary>
        /// Builds a one-row table whose only values come from column defaults. The row is added
        /// after the defaults are set, so it carries the base currency and both dates.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay) {
            DataTable dt = new DataTable();
            dt.TableName = "TableInfo";
            DataColumn dcM_ma_nt0 = new DataColumn("M_ma_nt0", typeof(string));
            dcM_ma_nt0.DefaultValue = M_ma_nt0; dt.Columns.Add(dcM_ma_nt0);
            DataColumn dcngay_ct1 = new DataColumn("ngay_ct1", System.Type.GetType("System.DateTime"));
            dcngay_ct1.DefaultValue = tu_ngay; dt.Columns.Add(dcngay_ct1);
            DataColumn dcngay_ct2 = new DataColumn("ngay_ct2", System.Type.GetType("System.DateTime"));
            dcngay_ct2.DefaultValue = den_ngay; dt.Columns.Add(dcngay_ct2);
            DataRow dr = dt.NewRow();
            dt.Rows.Add(dr);

            return dt;
        }

        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay, string tk, string ten_tk, 
                                      string advance,string no_co, int mau_bc, int nhom_theo_tk_du, int nhom_theo_ma_kh) {

            string cols = string.Empty;

            ghi_no_co = no_co;
            StartUp.Nhom_theo_tk_du = nhom_theo_tk_du;
            StartUp.Nhom_theo_ma_kh = nhom_theo_ma_kh;
            _nhom_theo_tk_du = nhom_theo_tk_du;
            _nhom_theo_ma_kh = nhom_theo_ma_kh;
            KindStyleReport = mau_bc;
            // Name of the main stored procedure. Detail also builds its detail procedure name from
            // this by adding "_Detail".
            strstore = CommandInfo["store_proc"].ToString();

            // Picks the browse definition by language ("V" or any other) and by mau_bc; only 0 and
            // 1 are mapped. Each definition is a '|'-separated list of column specs.
            string[] ebrowse = null;
            switch (M_LAN) {
                case "V":
                    switch (mau_bc) {
                        case 0: ebrowse = CommandInfo["Vbrowse1"].ToString().Split('|'); break;
                        case 1: ebrowse = CommandInfo["Vbrowse2"].ToString().Split('|'); break;
                    }
                    break;
                default:
                    switch (mau_bc) {
                        case 0: ebrowse = CommandInfo["Ebrowse1"].ToString().Split('|'); break;
                        case 1: ebrowse = CommandInfo["Ebrowse2"].ToString().Split('|'); break;
                    }
                    break;
            }

            // Maps the two 0/1 flags to segments 0 to 3. For example, tk_du=1 and ma_kh=0 picks
            // ebrowse[1], and both set picks ebrowse[2]. Any other values leave cols empty.
            if(nhom_theo_tk_du==0 && nhom_theo_ma_kh==0) {
                cols = ebrowse[0];
            }
            if (nhom_theo_tk_du == 1 && nhom_theo_ma_kh == 0) {
                cols = ebrowse[1];
            }
            if (nhom_theo_tk_du == 1 && nhom_theo_ma_kh == 1) {
                cols = ebrowse[2];
            }
            if (nhom_theo_tk_du == 0 && nhom_theo_ma_kh == 1) {
                cols = ebrowse[3];
            }

            strBrowseDetail = ebrowse[4];

            // An empty date value becomes "". Otherwise the date becomes an eight-digit
            // year-month-day string, which is passed as a Char parameter.
            var ngay_ct1 = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            var ngay_ct2 = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);

            try {
                string is_all_ma_dvcs = FrmFilter.Ma_DVCS;
                if (isFirstLoad) {
                    // EXEC with a variable runs the procedure whose name is in @store.
                    // @is_all_ma_dvcs is 1 when FrmFilter.Ma_DVCS has text and 0 otherwise.
                    cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @advance, @nhom_theo_tk_du, @nhom_theo_ma_kh, @is_all_ma_dvcs";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = ngay_ct1;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = ngay_ct2;
                    cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;
                    cmd.Parameters.Add("@nhom_theo_tk_du", SqlDbType.Int).Value = nhom_theo_tk_du;
                    cmd.Parameters.Add("@nhom_theo_ma_kh", SqlDbType.Int).Value = nhom_theo_ma_kh;
                    if (string.IsNullOrEmpty(is_all_ma_dvcs))
                        cmd.Parameters.Add("@is_all_ma_dvcs", SqlDbType.Int).Value = 0;
                    else
                        cmd.Parameters.Add("@is_all_ma_dvcs", SqlDbType.Int).Value = 1;

                    dstmp = SysObj.ExcuteReader(cmd);
                    DataTable tableCT = dstmp.Tables[0];
                    // The first result table is detached from dstmp because a DataTable can belong
                    // to only one DataSet, and it is about to join dsCovvth1.
                    dstmp.Tables.Remove(tableCT);

                    // Goes on only if the result still has a table after the first one is removed.
                    if (dstmp != null && dstmp.Tables.Count > 0) {
                        tableCT.TableName = "TableCT";
                        dsCovvth1.Tables.Clear();
                        // A copy of TableInfo is added, and TableInfo is not rebuilt on refresh.
                        dsCovvth1.Tables.Add(CreateTableInfo(tu_ngay, den_ngay).Copy());
                        dsCovvth1.Tables.Add(tableCT);

                        // The grid binds to TableCT's DefaultView. The handlers wire F7 to print,
                        // F5 to detail, Ctrl+R to refresh and Ctrl+L to reopen the filter.
                        oBrowse = new FormBrowse(SysObj, tableCT.DefaultView, cols);
                        oBrowse.F7 += oBrowse_F7;
                        oBrowse.F5 += oBrowse_F5;
                        oBrowse.CTRL_R += oBrowse_CTRL_R;
                        oBrowse.CTRL_L += oBrowse_CTRL_L;

                        // Also reacts to a plain F5 seen at the window level, so the detail opens
                        // even if the grid does not raise its own F5.
                        oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        oBrowse.frmBrw.Title = Title;
                        oBrowse.SetRowColorByTag("tag", "0", Color.FromRgb(0, 0, 0), true);
                    }
                } else {
                    // Refresh path: reuses the command and grid built by the first load.
                    if (dsCovvth1 == null || dstmp == null) return;

                    cmd.Parameters["@ngay_ct1"].Value = ngay_ct1;
                    cmd.Parameters["@ngay_ct2"].Value = ngay_ct2;
                    cmd.Parameters["@advance"].Value = advance;
                    cmd.Parameters["@nhom_theo_tk_du"].Value = nhom_theo_tk_du;
                    cmd.Parameters["@nhom_theo_ma_kh"].Value = nhom_theo_ma_kh;
                    if (string.IsNullOrEmpty(is_all_ma_dvcs))
                        cmd.Parameters["@is_all_ma_dvcs"].Value = 0;
                    else
                        cmd.Parameters["@is_all_ma_dvcs"].Value = 1;

                    // Drops the leftover first table from the previous run before the query runs
                    // again.
                    if (dstmp.Tables.Count > 0)
                        dstmp.Tables.RemoveAt(0);
                    cmd.Parameters["@store"].Value = strstore;
                    cmd.Parameters["@advance"].Value = advance;
                    dstmp = SysObj.ExcuteReader(cmd);
                    DataTable tableCT = dstmp.Tables[0];
                    dstmp.Tables.Remove(tableCT);

                    if (dstmp != null && dstmp.Tables.Count > 0) {
                        tableCT.TableName = "TableCT";

                        // Removes the old TableCT before adding the new one, because names must be
                        // unique within a DataSet.
                        if (dsCovvth1.Tables["TableCT"] != null)
                            dsCovvth1.Tables.Remove("TableCT");

                        dsCovvth1.Tables.Add(tableCT);
                        // Rebuilds the field layout and sum fields from cols, then rebinds the
                        // grid to the new TableCT. The summaries are cleared and recomputed so the
                        // totals match the new rows.
                        oBrowse.DataGrid.FieldLayouts.Clear();

                        FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, cols, dstmp.Tables[0]);
                        oBrowse.DataGrid.FieldLayouts.Add(fl);
                        SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, cols);
                        oBrowse.DataGrid.DataSource = tableCT.DefaultView;
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                        oBrowse.SetActiveRecord();
                    }
                }

                // Only the first load shows the dialog. A refresh runs while this earlier call is
                // still blocked in ShowDialog and just updates that grid.
                if (isFirstLoad) {
                    oBrowse.frmBrw.LanguageID = "Covvth1Browse";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    // browseClosed is set first so the Closing handler lets this close go through
                    // instead of hiding the form.
                    _Form.Close();
                }
            } catch (Exception ex) {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e) {
            // Marks the filter form so that its next run is a refresh of the open grid.
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            _Form.chkTk_du.Focus();

            // While the browse is open, closing the filter form hides it instead. A handler is
            // added on each Ctrl+L.
            _Form.Closing += (ss, ee) => { if (browseClosed) return; ee.Cancel = true;_Form.Visibility = Visibility.Hidden; };
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e) {
            // Takes the dates, account, advance filter and debit/credit text from the filter form.
            // It passes the stored report kind and grouping flags, not values read from the form.
            CallReport(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.txtTk.Text.Trim(), _Form.tblTen_tk.Text.Trim(), _Form.GetStringAdvance(),
                       _Form.txtGhi_no_co.Text, KindStyleReport, Nhom_theo_tk_du, Nhom_theo_ma_kh);
        }

        private static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Keyboard.Modifiers must be None, so Ctrl+F5 or Shift+F5 do not open the detail.
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
                Detail();
        }

        private static void oBrowse_F5(object sender, EventArgs e) {
            Detail();
        }

        private static void Detail() {
            string cols = strBrowseDetail;
            string advance = _Form.GetStringAdvance();
            string ma_vv = "";
            string ten_vv = "";
            string ma_kh = "";
            string tk_du = "";
            string tk = "";
            string ma_dvcs = "";

            // Nothing happens without an active row in the main grid.
            if (oBrowse.ActiveRecord == null) return;
            ma_vv = oBrowse.ActiveRecord.Cells["ma_vv1"].Value.ToString().Trim();
            ten_vv = M_LAN.Equals("V") ? oBrowse.ActiveRecord.Cells["ten_vv"].Value.ToString().Trim() : oBrowse.ActiveRecord.Cells["ten_vv2"].Value.ToString().Trim();
            // ma_kh and tk_du are read only when the grid is grouped by them; otherwise they stay
            // "" and add no condition.
            ma_kh = (Nhom_theo_ma_kh == 0) ? "" : oBrowse.ActiveRecord.Cells["ma_kh"].Value.ToString().Trim();
            tk_du = (Nhom_theo_tk_du == 0) ? "" : oBrowse.ActiveRecord.Cells["tk_du"].Value.ToString().Trim();
            tk = oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim();
            ma_dvcs = oBrowse.ActiveRecord.Cells["ma_dvcs"].Value.ToString().Trim();

            // Each non-empty key adds a condition to the filter text, with single quotes doubled.
            // For example, ma_vv AB'1 adds " AND ma_vv = 'AB''1'".
            if (ma_vv != "")
                advance = advance + " AND ma_vv = '" + ma_vv.Replace("'", "''") + "'";

            if (ma_kh != "")
                advance = advance + " AND ma_kh = '" + ma_kh.Replace("'", "''") + "'";

            if (tk_du != "")
                advance = advance + " AND tk_du = '" + tk_du.Replace("'", "''") + "'";

            if (tk != "")
                advance = advance + " AND tk = '" + tk.Replace("'", "''") + "'";

            // The unit code is matched as a prefix: ma_dvcs X gives "like 'X%'".
            if (ma_dvcs != "")
                advance = advance + " and ma_dvcs like '" + ma_dvcs.Replace("'", "''") + "%'";

            try {
                var tu_ngay = _Form.txtngay_ct1.Value;
                var den_ngay = _Form.txtngay_ct2.Value;
                var ngay_ct1 = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
                var ngay_ct2 = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);

                SqlCommand cmd = new SqlCommand();
                // The procedure name is joined into the text. Only the dates and the filter text
                // go as parameters.
                cmd.CommandText = "EXEC " + strstore + "_Detail @ngay_ct1, @ngay_ct2, @advance";
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = ngay_ct1;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = ngay_ct2;
                cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;
                DataSet ds = SysObj.ExcuteReader(cmd);

                if (ds != null && ds.Tables.Count > 0) {
                    FormBrowse oBrowseDetail = new FormBrowse(SysObj, ds.Tables[0].DefaultView, cols);

                    // The detail grid is read-only, closes on Esc, and takes a title in Vietnamese
                    // or English by language.
                    oBrowseDetail.frmBrw.EscToClose = true;
                    oBrowseDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowseDetail.frmBrw.Title = SysFunc.Cat_Dau("Chi tiet ps cua " + ma_vv + " - " + ten_vv);
                    if (M_LAN != "V")
                        oBrowseDetail.frmBrw.Title = SysFunc.Cat_Dau("Detail of " + ma_vv + " - " + ten_vv);
                    oBrowseDetail.frmBrw.LanguageID = "Covvth1Detail";
                    oBrowseDetail.ShowDialog();
                }
            } catch (Exception ex) {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_F7(object sender, EventArgs e) {
            Print();
        }

        private static void Print() {
            string ghino = "0";
            // A "*" (after trimming) becomes "0". Any other text is passed through as it is.
            if (!ghi_no_co.Trim().Equals("*")) ghino = ghi_no_co;
            ReportManager rm = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport, ghino);
            // Copies the grid's current filter into TableCT for the preview, then resets it
            // afterwards so dsCovvth1 holds all rows again.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsCovvth1, "TableCT");
            rm.Preview(dsCovvth1);
            SysFunc.ResetFilter(ref dsCovvth1, "TableCT");
        }

        /** Lay phan column browse hien thi */
        private static string GetTableShow(int mau_bc, string no_co, bool isDetail) {
            string cols = string.Empty;
            // Uses the same language and mau_bc choice as CallReport. Non-detail takes segment 0,
            // and detail takes segment 1.
            string[] ebrowse = null;
            switch (M_LAN) {
                case "V":
                    switch (mau_bc) {
                        case 0: ebrowse = CommandInfo["Vbrowse1"].ToString().Split('|'); break;
                        case 1: ebrowse = CommandInfo["Vbrowse2"].ToString().Split('|'); break;
                    }
                    break;
                default:
                    switch (mau_bc) {
                        case 0: ebrowse = CommandInfo["Ebrowse1"].ToString().Split('|'); break;
                        case 1: ebrowse = CommandInfo["Ebrowse2"].ToString().Split('|'); break;
                    }
                    break;
            }

            if (!isDetail) {
                cols = ebrowse[0];
                // Splits the columns on ';' and adds ":IV" to some of them. tk_du columns get it
                // when not grouped by contra account, and ma_kh or ten_kh columns when not grouped
                // by customer. ma_vv1 gets it only when neither flag is set; for example, flags 0
                // and 0 give ma_vv1 as "ma_vv1…:IV".
                string[] collist = cols.Split(';').Select(x=>{
                    if(x.StartsWith("tk_du")) {
                        if (Nhom_theo_tk_du == 0) return x + ":IV";                        
                    }
                    else if(x.StartsWith("ma_kh") || x.StartsWith("ten_kh")) {
                        if (Nhom_theo_ma_kh == 0) return x + ":IV";
                    } else if (x.StartsWith("ma_vv1")) {
                        if (Nhom_theo_tk_du + Nhom_theo_ma_kh == 0) return x + ":IV"; 
                    }

                    return x;
                }).ToArray();

                cols = string.Join(";", collist);
            } else {
                cols = ebrowse[1];
            }

            return cols;
        }

        /// <summary>
        /// Returns 0 for null or for text that decimal.TryParse cannot read, since a failed
        /// TryParse sets its output to zero.
        /// </summary>
        private static decimal DecimalTryParse(object value) {
            decimal output = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out output);

            return output;
        }
    }
}

/*
 * Drives the report. Run reads currency and format options, looks up the command row for the menu
 * id, and shows the filter form modally. The form's OK calls CallReport. On first load it runs the
 * stored procedure named in that row and opens a modal browse grid; later calls reuse the same
 * command and refresh that grid. The browse's CTRL_L event reopens the filter for a new query,
 * CTRL_R reruns with the current filter values, and F7 prints. All state lives in static fields
 * shared by these calls, so Run must set CommandInfo before any report call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SmErrorLib;
using System.Data;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using System.ComponentModel;
using System.Windows;
using System.Data.SqlClient;

namespace Cotkbk2
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Dataset handed to the report: TableInfo from the first load plus TableCT, which is
        /// rebuilt on each print.
        /// </summary>
        public static DataSet dsCotkbk2 = new DataSet();
        /// <summary>
        /// Command row for Menu_Id, supplying title, store_proc, rep_file and the browse column
        /// lists. Run sets it and every later call reads it.
        /// </summary>
        public static DataRow CommandInfo;
        public static string Title = "";
        public static string TableList = "v_Cotkbk2";

        /// <summary>
        /// One command reused across calls. The first load adds the parameters and a refresh only
        /// changes their values, so the parameters must exist before a refresh.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Latest query result. The browse grid shows its first table and Print copies from it.
        /// </summary>
        private static DataSet dstmp = new DataSet();
        private static FrmFilter _Form;
        /// <summary>
        /// Stays false while the browse is open, so the filter's Closing handler hides the form
        /// instead of closing it. It is set true once the browse dialog returns.
        /// </summary>
        private static bool browseClosed;
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_IP_SL;
        public static string M_IP_GIA;
        public static string M_IP_GIA_NT;
        public static string M_ma_nt0;
        /// <summary>
        /// Report template index from the filter, kept for the CTRL_R refresh and for Print.
        /// </summary>
        private static int KindStyleReport = -1;
        private static string Ghi_no_co = "*";

        public override void Run()
        {
            Namespace = "Cotkbk2";

            // M_ma_nt0, M_IP_TIEN and M_IP_TIEN_NT later become TableInfo column values in
            // CreateTableInfo.
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();
            M_IP_GIA = SysObj.GetOption("M_IP_GIA").ToString();
            M_IP_GIA_NT = SysObj.GetOption("M_IP_GIA_NT").ToString();

            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);

            // With no command row for the menu id, nothing is shown and Run returns.
            if (CommandInfo != null)
            {
                Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["title"].ToString() : CommandInfo["title2"].ToString());
                _Form = new FrmFilter();
                browseClosed = false;
                LorlaNor.SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                // Blocks until the filter is closed, which happens after the browse dialog ends.
                _Form.ShowDialog();
            }
        }

        /// <summary>
        /// Builds a one-row header table. Every value goes into a column default, so the row added
        /// below picks them all up without assigning cells.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay, string tk, string ten_tk, string ten_tk2)
        {
            DataTable dt = new DataTable();
            dt.TableName = "TableInfo";
            DataColumn dc = new DataColumn("M_ma_nt0", typeof(string));
            dc.DefaultValue = M_ma_nt0; dt.Columns.Add(dc);
            dc = new DataColumn("M_IP_TIEN", typeof(string));
            dc.DefaultValue = M_IP_TIEN; dt.Columns.Add(dc);
            dc = new DataColumn("M_IP_TIEN_NT", typeof(string));
            dc.DefaultValue = M_IP_TIEN_NT; dt.Columns.Add(dc);
            dc = new DataColumn("ngay_ct1", typeof(DateTime));
            dc.DefaultValue = tu_ngay; dt.Columns.Add(dc);
            dc = new DataColumn("ngay_ct2", typeof(DateTime));
            dc.DefaultValue = den_ngay; dt.Columns.Add(dc);
            dc = new DataColumn("tk", typeof(string));
            dc.DefaultValue = tk; dt.Columns.Add(dc);
            dc = new DataColumn("ten_tk", typeof(string));
            dc.DefaultValue = ten_tk; dt.Columns.Add(dc);
            dc = new DataColumn("ten_tk2", typeof(string));
            dc.DefaultValue = ten_tk2; dt.Columns.Add(dc);


            // NewRow fills each cell from its DefaultValue; for example, tk = "111" gives a row
            // whose tk cell is "111".
            DataRow dr = dt.NewRow();
            dt.Rows.Add(dr);
            return dt;
        }

        /// <summary>
        /// Runs the report query and shows or refreshes the browse grid. With isFirstLoad true it
        /// builds the command and opens a modal browse; with false it reuses the command and
        /// rebinds the existing grid. Exceptions go to ErrorLog and are not rethrown.
        /// </summary>
        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay, string tk, string ten_tk, string ten_tk2, string advance, string no_co, int mau_bc)
        {
            string storeCall = CommandInfo["store_proc"].ToString();
            string tencotShow = GetTableShow(mau_bc, no_co, false);            
            // Dates reach the procedure as eight-character yyyyMMdd text; an empty value becomes
            // an empty string.
            string strNgay_ct1 = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            string strNgay_ct2 = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);

            KindStyleReport = mau_bc;
            Ghi_no_co = no_co;
            try
            {
                if (isFirstLoad)
                {
                    
                    // The procedure name is passed as @store; SQL Server's EXEC accepts a variable
                    // holding the module name, so storeCall comes from the command row.
                    cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @tk, @no_co, @advance";
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = storeCall;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = strNgay_ct1;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = strNgay_ct2;
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@no_co", SqlDbType.VarChar).Value = no_co;
                    cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;

                    dstmp = SysObj.ExcuteReader(cmd);

                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        // The header table is added only here, so a refresh keeps the first load's
                        // values in TableInfo.
                        dsCotkbk2.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ten_tk2).Copy());

                        // The grid shows the column set chosen by GetTableShow. Editing and label
                        // click actions are turned off, and SetRowColorByTag is given the tag
                        // column with value "0".
                        oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, (DataView)dstmp.Tables[0].DefaultView, tencotShow);
                        oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = LabelClickAction.Nothing;
                        oBrowse.SetRowColorByTag("tag", "0");
                    }
                }
                else
                {
                    // A refresh needs the objects from a first load; without them it does nothing.
                    if (dsCotkbk2 == null || dstmp == null)
                        return;

                    cmd.Parameters["@ngay_ct1"].Value = strNgay_ct1;
                    cmd.Parameters["@ngay_ct2"].Value = strNgay_ct2;
                    cmd.Parameters["@tk"].Value = tk;
                    cmd.Parameters["@no_co"].Value = no_co;
                    cmd.Parameters["@advance"].Value = advance;

                    // The old result table is dropped before the query runs again.
                    dstmp.Tables.Remove(dstmp.Tables[0]);

                    dstmp = SysObj.ExcuteReader(cmd);

                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        // Rebinding replaces the rows. Summaries are cleared and rebuilt for the
                        // new data, and the first record becomes active when any exist.
                        oBrowse.frmBrw.oBrowse.DataSource = (IEnumerable)dstmp.Tables[0].DefaultView;
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();

                        if (oBrowse.frmBrw.oBrowse.Records.Count > 0)
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[0];
                    }
                }

                // Example: with tk "111" in language V, the window reads Title + ": Tk 111 - " +
                // the account name from ten_tk.
                oBrowse.frmBrw.Title = Title + (M_LAN.Equals("V") ? ": Tk " : ": Account ") + tk + " - " + LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? ten_tk : ten_tk2);

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Cotkbk2_1";
                    // Modal, so CallReport returns only after the browse closes. browseClosed must
                    // be set before _Form.Close so the filter's Closing handler lets the close
                    // through, which ends Run's ShowDialog.
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _Form.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Shows the hidden filter again with isFirstLoad false, so its OK refreshes the open
        /// browse instead of opening another. The Closing handler turns a close into hiding while
        /// the browse is still open.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = System.Windows.Visibility.Visible;
            _Form.txtngay_ct1.Focus();
            _Form.Closing += new CancelEventHandler(delegate(object ss, CancelEventArgs ee)
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _Form.Visibility = System.Windows.Visibility.Hidden;
            });
        }

        /// <summary>
        /// Reruns the query with the filter's current fields and the last template. Account names
        /// come from the last OK.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallReport(false,
                (object)_Form.txtngay_ct1.Value,
                (object)_Form.txtngay_ct2.Value,
                _Form.txtTk.Text.Trim(),
                _Form.ten_tk,
                _Form.ten_tk2,
                _Form.GetStringAdvance(),
                _Form.txtGhi_no_co.Text,
                KindStyleReport);
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        /// <summary>
        /// Prints the grid rows whose tag is '1'. DSCopyWithFilter writes the grid's rows back into
        /// dstmp, then TableCT is rebuilt from it for the report.
        /// </summary>
        private static void Print()
        {
            SmReport.ReportManager report = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dstmp, 0);

            // Removed first because adding a second table with the same name to a DataSet throws.
            if (dsCotkbk2.Tables["TableCT"] != null)
                dsCotkbk2.Tables.Remove("TableCT");

            DataTable dtctmp = dstmp.Tables[0].Copy();
            dtctmp.TableName = "TableCT";
            // Only rows with tag '1' reach TableCT, because ToTable copies just the filtered view
            // into a new table.
            dtctmp.DefaultView.RowFilter = "tag = '1'";
            dsCotkbk2.Tables.Add(dtctmp.DefaultView.ToTable().Copy());

            report.Preview(dsCotkbk2);

            LorlaNor.SysFunc.ResetFilter(ref dsCotkbk2, "TableCT");
        }

        /// <summary>
        /// Lấy Tên Table chứa các cột sẽ show
        /// </summary>
        /// <param name="mau_bc">Mẫu báo cáo</param>
        /// <param name="isDetail">Có phải là thông tin chi tiết</param>
        private static string GetTableShow(int mau_bc, string no_co, bool isDetail)
        {
            // Language V uses Vbrowse1 or Vbrowse2, and other languages use Ebrowse1 or Ebrowse2,
            // chosen by mau_bc 0 or 1. The first '|' segment is returned, so "a|b" yields "a";
            // every no_co case takes that same segment.
            string shortNameOfCols = string.Empty;
            string[] arrStrTables = null;

            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            arrStrTables = CommandInfo["Vbrowse1"].ToString().Split(new char[] { '|' });
                            break;
                        case 1:
                            arrStrTables = CommandInfo["Vbrowse2"].ToString().Split(new char[] { '|' });
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            arrStrTables = CommandInfo["Ebrowse1"].ToString().Split(new char[] { '|' });
                            break;
                        case 1:
                            arrStrTables = CommandInfo["Ebrowse2"].ToString().Split(new char[] { '|' });
                            break;
                    }
                    break;
            }

            switch (no_co)
            {
                case "1":
                    shortNameOfCols = arrStrTables[0];
                    break;
                case "2":
                    shortNameOfCols = arrStrTables[0];
                    break;
                default:
                    shortNameOfCols = arrStrTables[0];
                    break;
            }

            return shortNameOfCols;
        }

        private static decimal DecimalTryParse(object value)
        {
            // Returns 0 for null or for text that does not parse as a decimal, since TryParse
            // leaves temp at 0 on failure.
            decimal temp = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out temp);
            return temp;
        }
    }
}

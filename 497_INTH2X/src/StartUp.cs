/*
 * Runs one report screen. Run reads number formats and the currency code from SysObj options,
 * looks up the command row for Menu_Id and shows the filter form. CallReport executes the
 * command's stored procedure through one shared SqlCommand, names the returned tables, appends a
 * one-row TableInfo of captions and shows TableCT in a FormBrowse grid with totals in its summary
 * row. Keys on that grid refresh the data in place (CTRL_R), open matching TableDetailF5 rows (F5)
 * or preview the report (F7). All state sits in static fields, so Run and a first-load CallReport
 * must come before any handler.
 */
using System;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using SmErrorLib;

namespace INTH2X {
    public class StartUp : StartupBase {
#region Global Variable
        /// <summary>
        /// Used to get dataset , datatable, datarow to show
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Kind of Style Report
        /// </summary>
        private static int KindStyleReport = -1;

        /// <summary>
        /// The class which containt informatin about command of form
        /// </summary>
        public static DataRow CommandInfo;

        /// <summary>
        /// Set by Run from the command's bar text when M_LAN is "V", otherwise from bar2, and
        /// reused as the title of the main browse window.
        /// </summary>
        public static string Title = "";

        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Format strings read from options in Run and passed to decimal.ToString for the quantity
        /// total (M_IP_SL) and the money totals (M_IP_TIEN, M_IP_TIEN_NT) in both browse windows.
        /// </summary>
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_IP_SL;
        public static string M_IP_GIA;
        public static string M_IP_GIA_NT;
        /// <summary>
        /// Currency code from the M_MA_NT0 option; CreateTableInfo puts it into the amount
        /// captions.
        /// </summary>
        public static string M_ma_nt0;

        public static string TableList = "v_INTH2X";

#endregion

        /// <summary>
        /// Options are read first because CallReport formats totals and builds TableInfo from them.
        /// If no command row exists for Menu_Id, nothing is shown. ShowDialog blocks until the
        /// filter form closes; a first-load CallReport closes it once its own browse window has
        /// closed.
        /// </summary>
        public override void Run() {

            Namespace = "INTH2X";
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();
            M_IP_GIA = SysObj.GetOption("M_IP_GIA").ToString();
            M_IP_GIA_NT = SysObj.GetOption("M_IP_GIA_NT").ToString();

            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (CommandInfo != null) {
                Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString()); 
                _Form = new FrmFilter();
                SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                _Form.ShowDialog();
            }
        }

        /// <summary>
        /// Builds a one-row table whose values all come from column DefaultValue, so the single row
        /// holds the currency code, both date-range captions in dd-MM-yyyy form and the amount
        /// captions. Both dates are cast to DateTime, so they must be DateTime values. loai_bc 1, 2
        /// and 3 each add the tieude_ma, tieude_ma2, tieude_ten and tieude_ten2 caption columns
        /// with different texts; any other value adds none of them.
        /// </summary>
        public static DataTable CreateTableInfo(int loai_bc, object tu_ngay, object den_ngay) {
            DataTable dt = new DataTable();
            dt.TableName = "TableInfo";
            DataColumn dc = new DataColumn("M_ma_nt0", typeof(string));
            dc.DefaultValue = M_ma_nt0;
            dt.Columns.Add(dc);
            dc = new DataColumn("ctNgDenNg", typeof(string));
            dc.DefaultValue = "TỪ NGÀY: " + string.Format("{0:dd-MM-yyyy}", (DateTime)tu_ngay) + " ĐẾN NGÀY: " + string.Format("{0:dd-MM-yyyy}", (DateTime)den_ngay);
            dt.Columns.Add(dc);
            dc = new DataColumn("ctNgDenNg2", typeof(string));
            dc.DefaultValue = "FROM DATE: " + string.Format("{0:dd-MM-yyyy}", (DateTime)tu_ngay) + " TO DATE: " + string.Format("{0:dd-MM-yyyy}", (DateTime)den_ngay);
            dt.Columns.Add(dc);
            dc = new DataColumn("gia_tri", typeof(string));
            dc.DefaultValue = "TỔNG TIỀN " + M_ma_nt0;
            dt.Columns.Add(dc);
            dc = new DataColumn("gia_tri2", typeof(string));
            dc.DefaultValue = M_ma_nt0 + " AMOUNT";
            dt.Columns.Add(dc);
            if (loai_bc == 1) {
                dc = new DataColumn("tieude_ma", typeof(string));
                dc.DefaultValue = "MÃ \r\n KHÁCH HÀNG";
                dt.Columns.Add(dc);
                dc = new DataColumn("tieude_ma2", typeof(string));
                dc.DefaultValue = "CUSTOMER ID";
                dt.Columns.Add(dc);
                dc = new DataColumn("tieude_ten", typeof(string));
                dc.DefaultValue = "TÊN KHÁCH HÀNG";
                dt.Columns.Add(dc);
                dc = new DataColumn("tieude_ten2", typeof(string));
                dc.DefaultValue = "CUSTOMER NAME";
                dt.Columns.Add(dc);
            } else if (loai_bc == 2) {
                dc = new DataColumn("tieude_ma", typeof(string));
                dc.DefaultValue = "MÃ DỰ ÁN";
                dt.Columns.Add(dc);
                dc = new DataColumn("tieude_ma2", typeof(string));
                dc.DefaultValue = "PROJECT ID";
                dt.Columns.Add(dc);
                dc = new DataColumn("tieude_ten", typeof(string));
                dc.DefaultValue = "TÊN DỰ ÁN";
                dt.Columns.Add(dc);
                dc = new DataColumn("tieude_ten2", typeof(string));
                dc.DefaultValue = "PROJECT NAME";
                dt.Columns.Add(dc);
            } else if (loai_bc == 3) {
                dc = new DataColumn("tieude_ma", typeof(string));
                dc.DefaultValue = "MÃ NHẬP XUẤT";
                dt.Columns.Add(dc);
                dc = new DataColumn("tieude_ma2", typeof(string));
                dc.DefaultValue = "REASON CODE";
                dt.Columns.Add(dc);
                dc = new DataColumn("tieude_ten", typeof(string));
                dc.DefaultValue = "TÊN NHẬP XUẤT";
                dt.Columns.Add(dc);
                dc = new DataColumn("tieude_ten2", typeof(string));
                dc.DefaultValue = "REASON NAME";
                dt.Columns.Add(dc);
            }
            // The row is created after all columns exist, because NewRow fills each column with
            // its default value at that moment.
            DataRow dr = dt.NewRow();
            dt.Rows.Add(dr);
            return dt;
        }

        /// <summary>
        /// isFirstLoad true runs the query with all parameters, builds the browse window and shows
        /// it modally; false reruns the shared command and rebinds the existing window. mau_bc is
        /// kept in KindStyleReport so refresh, detail and print reuse it. Any exception from the
        /// query or from reading the result tables is logged by ErrorLog.CatchMessage and the
        /// method returns normally.
        /// </summary>
        public static void CallReport(bool isFirstLoad, int loai_bc, object tu_ngay, object den_ngay, string advance, int mau_bc) {
            strstore = CommandInfo["store_proc"].ToString();

            // An empty date becomes an empty string; otherwise the value is cast to DateTime and
            // sent as yyyyMMdd, eight digits with no separators.
            string ngay_ct1 = (string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay));
            string ngay_ct2 = (string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay));
            KindStyleReport = mau_bc;
            // Chosen before the query so the grid layout matches mau_bc and loai_bc; see
            // GetTableShow.
            string strMau_bc = GetTableShow(mau_bc, loai_bc);
            try {
                if (isFirstLoad) {
                    // The procedure name is bound through @store, and a fifth argument 1 is
                    // appended only when the filter form's txtma_kh box holds non-blank text.
                    cmd.CommandText = "EXEC @store @loai_bc, @ngay_ct1, @ngay_ct2, @advance" + (string.IsNullOrEmpty(_Form.txtma_kh.Text.Trim()) ? "" : ",1");
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                    cmd.Parameters.Add("@loai_bc", SqlDbType.Int).Value = loai_bc;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = ngay_ct1;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = ngay_ct2;
                    cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;
                    dsReport = SysObj.ExcuteReader(cmd);
                    if (dsReport != null && dsReport.Tables.Count > 0) {
                        // Tables are named by position and later code finds them by these names:
                        // the first supplies the totals row, the second the grid rows, the third
                        // the rows shown by Detail, which reads it as Tables[2]. TableInfo is
                        // appended after them for the printed report.
                        dsReport.Tables[0].TableName = "TableTongDorsarel";
                        dsReport.Tables[1].TableName = "TableCT";
                        dsReport.Tables[2].TableName = "TableDetailF5";
                        dsReport.Tables.Add(CreateTableInfo(loai_bc, tu_ngay, den_ngay).Copy());
                        // The grid shows TableCT's DefaultView with the layout string from
                        // GetTableShow; the F7, F5 and CTRL_R handlers are wired only here, once
                        // per window, and editing is turned off.
                        oBrowse = new FormBrowse(SysObj, dsReport.Tables["TableCT"].DefaultView, strMau_bc);
                        oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        oBrowse.frmBrw.Title = Title;
                    }
                } else {
                    // A refresh works on the dataset and window from a first load; with no dataset
                    // it does nothing.
                    if (dsReport == null) {
                        return;
                    }
                    // Only these two parameters are reset, so @loai_bc, both dates and the ",1"
                    // suffix keep their first-load values, while TableInfo below is rebuilt from
                    // the new arguments.
                    cmd.Parameters["@store"].Value = strstore;
                    cmd.Parameters["@advance"].Value = advance;
                    dsReport = SysObj.ExcuteReader(cmd);
                    if (dsReport != null && dsReport.Tables.Count > 0) {
                        dsReport.Tables[0].TableName = "TableTongDorsarel";
                        dsReport.Tables[1].TableName = "TableCT";
                        dsReport.Tables[2].TableName = "TableDetailF5";
                        dsReport.Tables.Add(CreateTableInfo(loai_bc, tu_ngay, den_ngay).Copy());
                        // Rebinding replaces the grid's data; the old summary definitions are
                        // cleared and UpdateSumaryFields is rerun before AddValueSummary below
                        // sets the totals again.
                        oBrowse.frmBrw.oBrowse.DataSource = dsReport.Tables["TableCT"].DefaultView;
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                    }
                }
                string temp = "";
                // The Total caption goes into the TableCT column at index 2 when M_LAN is "V",
                // else index 3, so the procedure's column order decides where the label appears.
                if (M_LAN.Equals("V")) {
                    temp = dsReport.Tables["TableCT"].Columns[2].ToString();
                } else {
                    temp = dsReport.Tables["TableCT"].Columns[3].ToString();
                }
                // Totals come from the first row of TableTongDorsarel, and any missing or non-numeric
                // value shows as zero. An empty TableTongDorsarel throws here and ends up in the catch
                // below.
                oBrowse.AddValueSummary(new string[] { temp, "so_luong", "tien", "tien_nt" }, new string[] { (M_LAN.Equals("V")) == true ? "Tổng cộng:" : "Total:", DecimalTryParse(dsReport.Tables["TableTongDorsarel"].Rows[0]["t_so_luong"]).ToString(M_IP_SL), DecimalTryParse(dsReport.Tables["TableTongDorsarel"].Rows[0]["t_tien"]).ToString(M_IP_TIEN), DecimalTryParse(dsReport.Tables["TableTongDorsarel"].Rows[0]["t_tien_nt"]).ToString(M_IP_TIEN_NT) });
                // Only the first load shows the window; ShowDialog blocks while refreshes, details
                // and prints run from its keys, and the filter form is closed once the window
                // closes.
                if (isFirstLoad) {
                    oBrowse.frmBrw.LanguageID = Namespace + "_1";                    
                    oBrowse.ShowDialog();
                    _Form.Close();
                }
            } catch (Exception ex) {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Rereads report kind, dates and advance filter from the filter form but keeps the first
        /// load's KindStyleReport. cbloai_bc's value must convert to an int, or Convert.ToInt32
        /// throws here, outside CallReport's catch.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e) {
            CallReport(false, Convert.ToInt32(_Form.cbloai_bc.Value.ToString()), _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.GetStringAdvance(), KindStyleReport);
        }

        static void oBrowse_F5(object sender, EventArgs e) {
            Detail();
        }

        /// <summary>
        /// Opens a second browse window with the TableDetailF5 rows that match the active grid row,
        /// and returns at once unless a data record is active. The match uses the second cell: its
        /// field name and trimmed value form the RowFilter, so a field X holding A1 gives X='A1'.
        /// The totals shown are the active row's own so_luong, tien and tien_nt values, not sums of
        /// the filtered rows.
        /// </summary>
        static void Detail() {
            if (oBrowse.ActiveRecord == null || (oBrowse.ActiveRecord as Record).RecordType != RecordType.DataRecord) {
                return;
            }
            string strMau_bc = GetTableShowDetail(KindStyleReport, Convert.ToInt32(_Form.cbloai_bc.Value.ToString()));
            string temp = "";
            decimal temp_so_luong = 0, temp_tien = 0, temp_tien_nt = 0;

            if (oBrowse.ActiveRecord.Cells[1].Value != null) {
                temp = oBrowse.ActiveRecord.Cells[1].Value.ToString().Trim();
                var temp2 = oBrowse.ActiveRecord.Cells[1].Field.Name.ToString().Trim();
                var temp3 = M_LAN.Equals("V") ? oBrowse.ActiveRecord.Cells[2].Value.ToString().Trim() : oBrowse.ActiveRecord.Cells[2].Value.ToString().Trim();
                temp_so_luong = DecimalTryParse(oBrowse.ActiveRecord.Cells["so_luong"].Value.ToString());
                // With KindStyleReport 0 only gia and tien are read and tien_nt stays 0; any other
                // style also reads gia_nt and tien_nt, which must then exist in the grid.
                if (KindStyleReport == 0) {
                    var temp_gia = DecimalTryParse(oBrowse.ActiveRecord.Cells["gia"].Value.ToString());
                    temp_tien = DecimalTryParse(oBrowse.ActiveRecord.Cells["tien"].Value.ToString());
                } else {
                    var temp_gia = DecimalTryParse(oBrowse.ActiveRecord.Cells["gia"].Value.ToString());
                    temp_tien = DecimalTryParse(oBrowse.ActiveRecord.Cells["tien"].Value.ToString());
                    var temp_gia_nt = DecimalTryParse(oBrowse.ActiveRecord.Cells["gia_nt"].Value.ToString());
                    temp_tien_nt = DecimalTryParse(oBrowse.ActiveRecord.Cells["tien_nt"].Value.ToString());
                }
                // The filter stays on Tables[2].DefaultView after the window closes and is
                // replaced on the next call.
                dsReport.Tables[2].DefaultView.RowFilter = temp2 + "='" + temp + "'";
                FormBrowse f = new FormBrowse(SysObj, dsReport.Tables[2].DefaultView, strMau_bc);
                f.frmBrw.EscToClose = true;
                f.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                // The title joins the matched value and the active row's third cell, and Cat_Dau
                // is applied to it as to the main title.
                f.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") == true ? "Chi tiet p.sinh cua " : "Details arising of ") + temp + " - " + temp3);

                f.AddValueSummary(new string[] { "so_ct", "so_luong", "tien", "tien_nt" }, new string[] { (M_LAN.Equals("V")) == true ? "Tổng cộng:" : "Total:", temp_so_luong.ToString(M_IP_SL), temp_tien.ToString(M_IP_TIEN), temp_tien_nt.ToString(M_IP_TIEN_NT) });

                f.frmBrw.LanguageID = Namespace + "_2";
                f.ShowDialog();

            }
        }
        /// <summary>
        /// Both this key handler and the FormBrowse F5 event lead to Detail; this one acts only
        /// when F5 is down with no modifier key.
        /// </summary>
        private static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if ((System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.F5) && System.Windows.Input.Keyboard.Modifiers == 0)) {
                Detail();
            }
        }
        private static void oBrowse_F7(object sender, EventArgs e) {
            Print();
        }
        /// <summary>
        /// Previews the report file named in CommandInfo's rep_file with the current
        /// KindStyleReport. DSCopyWithFilter receives the grid and dsReport by reference before the
        /// preview, and ResetFilter is called on TableCT right after it.
        /// </summary>
        static void Print() {
            ReportManager rptManager = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "TableCT");
            rptManager.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "TableCT");
        }

        /// <summary>
        /// Picks the grid layout from CommandInfo: M_LAN "V" reads Vbrowse1 or Vbrowse2, any other
        /// language Ebrowse1 or Ebrowse2, with mau_bc 0 choosing the first and 1 the second. The
        /// text is split on '|'; loai_bc 1 takes segment 0, 2 takes segment 1 and anything else
        /// segment 2, so "a|b|c|d" with loai_bc 2 gives "b". A mau_bc other than 0 or 1 returns an
        /// empty string, and a field with too few segments throws IndexOutOfRangeException.
        /// </summary>
        static string GetTableShow(int mau_bc, int loai_bc) {
            string frmBrowse = string.Empty;
            string[] strMau_bc = null;
            switch (M_LAN) {
                case "V":
                    switch (mau_bc) {
                        case 0:
                            strMau_bc = CommandInfo["Vbrowse1"].ToString().Split('|');
                            if (loai_bc == 1) {
                                frmBrowse = strMau_bc[0];
                            } else if (loai_bc == 2) {
                                frmBrowse = strMau_bc[1];
                            } else {
                                frmBrowse = strMau_bc[2];
                            }
                            break;
                        case 1:
                            strMau_bc = CommandInfo["Vbrowse2"].ToString().Split('|');
                            if (loai_bc == 1) {
                                frmBrowse = strMau_bc[0];
                            } else if (loai_bc == 2) {
                                frmBrowse = strMau_bc[1];
                            } else {
                                frmBrowse = strMau_bc[2];
                            }
                            break;
                    }
                    break;
                default:
                    switch (mau_bc) {
                        case 0:
                            strMau_bc = CommandInfo["Ebrowse1"].ToString().Split('|');
                            if (loai_bc == 1) {
                                frmBrowse = strMau_bc[0];
                            } else if (loai_bc == 2) {
                                frmBrowse = strMau_bc[1];
                            } else {
                                frmBrowse = strMau_bc[2];
                            }
                            break;
                        case 1:
                            strMau_bc = CommandInfo["Ebrowse2"].ToString().Split('|');
                            if (loai_bc == 1) {
                                frmBrowse = strMau_bc[0];
                            } else if (loai_bc == 2) {
                                frmBrowse = strMau_bc[1];
                            } else {
                                frmBrowse = strMau_bc[2];
                            }
                            break;
                    }
                    break;
            }
            return frmBrowse;
        }

        /// <summary>
        /// Chooses the field the same way as GetTableShow but always returns segment 3, so each
        /// browse field needs at least four '|'-separated parts; "a|b|c|d" gives "d" for every
        /// loai_bc.
        /// </summary>
        static string GetTableShowDetail(int mau_bc, int loai_bc) {
            string frmBrowse = string.Empty;
            string[] strMau_bc = null;
            switch (M_LAN) {
                case "V":
                    switch (mau_bc) {
                        case 0:
                            strMau_bc = CommandInfo["Vbrowse1"].ToString().Split('|');
                            frmBrowse = strMau_bc[3];
                            break;
                        case 1:
                            strMau_bc = CommandInfo["Vbrowse2"].ToString().Split('|');
                            frmBrowse = strMau_bc[3];
                            break;
                    }
                    break;
                default:
                    switch (mau_bc) {
                        case 0:
                            strMau_bc = CommandInfo["Ebrowse1"].ToString().Split('|');
                            frmBrowse = strMau_bc[3];
                            break;
                        case 1:
                            strMau_bc = CommandInfo["Ebrowse2"].ToString().Split('|');
                            frmBrowse = strMau_bc[3];
                            break;
                    }
                    break;
            }
            return frmBrowse;
        }
        /// <summary>
        /// used to parse all value to decimal, if value cann't convert to decimal, it will return 0
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        static decimal DecimalTryParse(object value) {
            // decimal.TryParse reads value.ToString() under the current culture's decimal and
            // group separators, and a failed parse leaves result at 0.
            decimal result = 0;
            if (value != null) {
                decimal.TryParse(value.ToString(), out result);
            }
            return result;
        }

        /// <summary>
        /// Created by Run; CallReport and the handlers read the report kind, dates and advance
        /// filter from its controls.
        /// </summary>
        private static FrmFilter _Form;
        /// <summary>
        /// Main grid window, created only on a first load; refreshes, Detail and Print all use this
        /// one instance.
        /// </summary>
        private static FormBrowse oBrowse;

        /// <summary>
        /// One command object shared by the first load and every refresh, which reuses its text and
        /// parameters.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();

        /// <summary>
        /// Procedure name from CommandInfo's store_proc, read again on every CallReport.
        /// </summary>
        private static string strstore;
    }
}

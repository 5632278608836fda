/*
 * Runs a date-ranged report. It reads the report's command row and display options, shows the
 * filter dialog, and turns the user's choices into a stored-procedure call plus a WHERE-style
 * filter string. The first result table is then shown in a grouped browse grid with totals. The
 * grid's key handlers reuse the shared instance state: F5 opens a detail grid from result table 1
 * with average prices, CTRL+R reruns the saved command and swaps in the new tables, and F7 prints
 * table-0 rows with a header table. Show must run first, because it fills every field the handlers
 * read, and each exit path shuts the application down unless the current process has the name
 * being checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalroTra;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows;
using System.Data;
using LorlaNor;
using Infragistics;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;

using LorlaNor.SM.FormBrowse;
using System.Data.SqlClient;
using SmReport;

namespace Inth3N
{
    /// <summary>
    /// Keeps report state in instance fields shared by Show and the grid handlers; Ma_nt0 and
    /// M_ngay_ct0 are static, so every instance shares them, including the one Run creates.
    /// </summary>
    class StartUp : StartupBase
    {
        /// <summary>
        /// Procedure results: table 0 feeds the main grid, table 1 the F5 details and table 2 the
        /// totals row; Show appends the filter table after them.
        /// </summary>
        private DataSet dsInth3N;
        /// <summary>
        /// Report definition row; its store_proc, bar/bar2, browse-layout and rep_file columns
        /// drive the query, the titles, the grid layouts and the printed report.
        /// </summary>
        private DataRow drCommandInfo;
        /// <summary>
        /// One-row header table holding code and name captions in both languages plus the date
        /// range; F7 adds a copy of it to the printed dataset.
        /// </summary>
        private DataTable dtInfo;
        private DataTable dtFilter;
        public static string Ma_nt0 = "VND";
        private FormBrowse oBrowse;
        /// <summary>
        /// Pipe-separated layout entries for the current language and template. Indexes 0 to 3 are
        /// group fields chosen by ct_theo, and index 4 is the F5 detail layout, so the source
        /// string must split into at least five parts.
        /// </summary>
        private string[] sFieldArrays;
        /// <summary>
        /// Kept after Show so CTRL+R can rerun the same procedure with the parameters chosen in the
        /// dialog.
        /// </summary>
        private SqlCommand cmdQuery;

        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Numeric format strings for price, foreign price, amount, foreign amount and quantity;
        /// any left null makes decimal.ToString use its general format.
        /// </summary>
        private string sIp_gia;
        private string sIp_gia_nt;
        private string sIp_tien;
        private string sIp_tien_nt;
        private string sIp_sl;
        private string sNum_separator;

        /// <summary>
        /// Sets Namespace, then runs the report on a new StartUp instance with the menu id given at
        /// startup.
        /// </summary>
        public override void Run()
        {
            Namespace = "Inth3N";
            StartUp app = new StartUp();
            app.Show(Menu_Id);
        }

        void Show(string id)
        {
            //Lay thong tin bao cao
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            // No report definition exists for the id, so the run stops without showing anything.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }
            //Lap bang thong tin dien giai header dinh dang file excel
            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ma", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ma2", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ten", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ten2", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            // The option reads share one guard: a failing read skips the remaining ones and leaves
            // their format strings null.
            try
            {
                sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");
                sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
                sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
                sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
                sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
                sIp_sl = (string)SysObj.GetOption("M_IP_SL");
            }
            catch (Exception E) { }
            //Lap bang filter thong tin 
            dtFilter = new DataTable("Filter");
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("loai_bc", typeof(int)), new DataColumn("ct_theo", typeof(int)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("gd", typeof(int)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ma_kh", typeof(string)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ma_vt", typeof(string)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ma_kho", typeof(string)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ma_dvcs", typeof(string)) });

            // Defaults are loai_bc 2, ct_theo 1, gd 0 and empty codes; the dialog edits this row
            // through its DataContext.
            dtFilter.Rows.Add(new object[] { 2, 1, 0, "", "", "", "" });

            //Giao dien nhap lieu
            Inth3NLoc frm = new Inth3NLoc();
            frm.DisplayLanguage = M_LAN;
            frm.DataContext = dtFilter;
            frm.BindingSysObj = SysObj;
            frm.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(drCommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString());
            SysFunc.LoadIcon(frm);
            // Cancelling the dialog ends the run in the same way as a missing definition.
            if (!frm.ShowDialog())
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }
            dtFilter.Rows[0]["ma_kh"] = frm.txtMa_kh.Text;
            dtFilter.Rows[0]["ma_vt"] = frm.txtMa_vt.Text;
            dtFilter.Rows[0]["ma_kho"] = frm.txtMaKho.Text;
            dtFilter.Rows[0]["ma_dvcs"] = frm.txtma_dvcs.Text;
            dtFilter.Rows[0]["ct_theo"] = frm.cbCt_theo.Value;
            dtFilter.Rows[0]["loai_bc"] = frm.cboloai_bc.Value;
            string sMa_kh = dtFilter.Rows[0]["ma_kh"].ToString().Trim();
            string sMa_vt = dtFilter.Rows[0]["ma_vt"].ToString().Trim();
            string sMa_kho = dtFilter.Rows[0]["ma_kho"].ToString().Trim();
            string sMa_dvcs = dtFilter.Rows[0]["ma_dvcs"].ToString().Trim();
            // Despite its name, this holds ct_theo, which selects the grouping in the switch
            // below.
            string sLoai_bc = dtFilter.Rows[0]["ct_theo"].ToString();
            // The filter starts as 1=1 so every condition can be appended with AND, and the whole
            // text is sent as @Advance. Code filters are prefix matches with single quotes
            // doubled; for example, O'B becomes ma_kh LIKE 'O''B%'.
            string sFilter = "1=1";
            // A transaction code of zero means no transaction filter is added.
            if (Convert.ToInt16(frm.txtMa_gd.Value) != 0)
                sFilter += " AND ma_gd = " + frm.txtMa_gd.Value.ToString();
            if (frm.txtPs_dc.Value.ToString() == "0")
                sFilter += " AND ct_dc = " + frm.txtPs_dc.Value.ToString();
            if (sMa_kh.Length > 0)
                sFilter += " AND ma_kh LIKE '" + sMa_kh.Replace("'", "''") + "%'";
            if (sMa_vt.Length > 0)
                sFilter += " AND ma_vt LIKE '" + sMa_vt.Replace("'", "''") + "%'";
            if (sMa_kho.Length > 0)
                sFilter += " and ma_kho Like '" + sMa_kho.Replace("'", "''") + "%'";
            if (sMa_dvcs.Length > 0)
                sFilter += " and ma_dvcs Like '" + sMa_dvcs.Replace("'", "''") + "%'";
            // The dialog's advanced filter is appended only when it is non-empty and not the
            // neutral 1=1.
            if((frm.AdvanceFilter != null) && (frm.AdvanceFilter.Length != 0) && (frm.AdvanceFilter != "1=1"))
            {
                sFilter += " AND " + frm.AdvanceFilter;
            }
            //Lay du lieu            
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@loai_bc", SqlDbType.VarChar).Value = dtFilter.Rows[0]["loai_bc"].ToString().Trim();
            cmdQuery.Parameters.Add("@ct_theo", SqlDbType.VarChar).Value = dtFilter.Rows[0]["ct_theo"].ToString().Trim();
            cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = frm.txtNgay_ct1.Value;
            cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = frm.txtNgay_ct2.Value;
            cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = sFilter;
            // The extra bit flag is sent only when a customer code was typed.
            if (frm != null 
                && !String.IsNullOrEmpty(frm.txtMa_kh.Text.Trim()))
                cmdQuery.Parameters.Add("@is_inbk3x", SqlDbType.Bit).Value = 1;

            dsInth3N = SysObj.ExcuteReader(cmdQuery);
            // When no result tables come back, the run shuts down as above.
            if (dsInth3N == null || dsInth3N.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }
            // Appending the filter table after the procedure's tables keeps it last; CTRL+R relies
            // on this to carry it over to the refreshed dataset.
            dsInth3N.Tables.Add(dtFilter);
            //Lay tieu de bao cao
            if (M_LAN.Equals("V"))
            {
                // Template value 0 uses the first browse layout and any other value the second, in
                // the language set by M_LAN.
                if (Convert.ToInt16(frm.txtMau_bc.Value) == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            }
            else
            {
                if (Convert.ToInt16(frm.txtMau_bc.Value) == 0)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
            }
            DateTime dNgay_ct1 = Convert.ToDateTime(frm.txtNgay_ct1.Value); 
            DateTime dNgay_ct2 =Convert.ToDateTime(frm.txtNgay_ct2.Value);
            string sGroupField = "";
            // ct_theo picks the group field and the header captions: 1 is item, 2 is customer, 3
            // is job, and any other value is reason code. For example, ct_theo 2 groups by
            // sFieldArrays[1].
            switch (sLoai_bc)
            {
                case "1":
                    sGroupField = sFieldArrays[0];
                    dtInfo.Rows.Add(new object[] { "MÃ VẬT TƯ", "ITEM ID", "TÊN VẬT TƯ", "ITEM NAME", dNgay_ct1, dNgay_ct2 });
                    break;
                case "2":
                    sGroupField = sFieldArrays[1];
                    dtInfo.Rows.Add(new object[] { "MÃ KHÁCH HÀNG", "CUSTOMER ID", "TÊN KHÁCH HÀNG", "CUSTOMER NAME", dNgay_ct1, dNgay_ct2 });
                    break;
                case "3":
                    sGroupField = sFieldArrays[2];
                    dtInfo.Rows.Add(new object[] { "MÃ DỰ ÁN", "JOB ID", "TÊN DỰ ÁN", "JOB NAME", dNgay_ct1, dNgay_ct2 });
                    break;
                default:
                    sGroupField = sFieldArrays[3];
                    dtInfo.Rows.Add(new object[] { "MÃ NHẬP XUẤT", "REASON CODE", "TÊN NHẬP XUẤT", "REASON NAME", dNgay_ct1, dNgay_ct2 });
                    break;
            }

            // The main grid shows table 0 grouped by the chosen field. Its footer shows total
            // quantity, amount and foreign amount from the first row of table 2, formatted with
            // the option formats.
            oBrowse = new FormBrowse(SysObj, dsInth3N.Tables[0].DefaultView, sGroupField);
            oBrowse.F5 += new FormBrowse.GridKeyUp_F5(_browser_F5);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(_browser_F7);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.AddValueSummary(new string[] { M_LAN.Equals("V") ? "ten" : "ten2", "so_luong", "tien", "tien_nt" }, 
                                    new string[] { M_LAN.Equals("V") ? "Tổng cộng:" : "Total:", 
                                        ParseDecimal(dsInth3N.Tables[2].Rows[0]["so_luong"], 0).ToString(sIp_sl),
                                        ParseDecimal(dsInth3N.Tables[2].Rows[0]["tien"], 0).ToString(sIp_tien),
                                        ParseDecimal(dsInth3N.Tables[2].Rows[0]["tien_nt"], 0).ToString(sIp_tien_nt)});
            SysFunc.LoadIcon(oBrowse.frmBrw);

            oBrowse.frmBrw.DisplayLanguage = M_LAN;
            oBrowse.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(drCommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString());
            oBrowse.SetRowColorByTag("tag", "0");
            oBrowse.frmBrw.LanguageID = "Inth3N_1";
            // Blocks until the grid closes; the key handlers run while it is open.
            oBrowse.ShowDialog();

            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }

        /// <summary>
        /// A null object is parsed as the default's text. The result is whatever TryParse writes,
        /// so text that does not parse gives 0, not the default.
        /// </summary>
        public decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal s = defaultvalue;
            decimal.TryParse(obj!=null? obj.ToString() :defaultvalue.ToString(), out s);
            return s;
        }

        /// <summary>
        /// Reruns the saved command and moves the trailing tables that the new result lacks, such
        /// as the appended filter table, from the old dataset into the new one. It then rebinds the
        /// grid and rebuilds the footer.
        /// </summary>
        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet dsInthmfp = SysObj.ExcuteReader(cmdQuery);
            if (dsInth3N == null || dsInthmfp == null)
                return;

            String sRowFilter = dsInth3N.Tables[0].DefaultView.RowFilter;
            //Bat lai con tro
            DataRecord curdatarecord = oBrowse.ActiveRecord as DataRecord;
            // The active row is remembered by position and restored only if the new grid still has
            // that many records.
            int activerow = 0;
            if (curdatarecord != null)
                activerow = curdatarecord.Index;
            // There is no increment because RemoveAt shifts the next table into index i. For
            // example, with 3 new tables and 4 old ones, table 3 is moved and the loop ends once
            // the old set has 3.
            for (int i = dsInthmfp.Tables.Count; i < dsInth3N.Tables.Count; )
            {
                DataTable dtRemovedFrom = dsInth3N.Tables[i];
                dsInth3N.Tables.RemoveAt(i);
                dsInthmfp.Tables.Add(dtRemovedFrom);
            }
            dsInth3N = dsInthmfp;
            //Update lai data
            oBrowse.DataGrid.DataSource = dsInth3N.Tables[0].DefaultView;

            // Old summary definitions are cleared before UpdateSumaryFields so they are rebuilt
            // against the new source.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();

            if (activerow < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[activerow];
            oBrowse.AddValueSummary(new string[] { M_LAN.Equals("V") ? "ten" : "ten2", "so_luong", "tien", "tien_nt" }, 
                                    new string[] { M_LAN.Equals("V") ? "Tổng cộng:" : "Total:", 
                                        ParseDecimal(dsInth3N.Tables[2].Rows[0]["so_luong"], 0).ToString(sIp_sl),
                                        ParseDecimal(dsInth3N.Tables[2].Rows[0]["tien"], 0).ToString(sIp_tien),
                                        ParseDecimal(dsInth3N.Tables[2].Rows[0]["tien_nt"], 0).ToString(sIp_tien_nt)});
        }

        /// <summary>
        /// Opens a detail grid for the active data row. It shows the rows of table 1 with the same
        /// ma0 and ma1, sorted by date, stt_ct_nkc and so_ct, with average prices in the footer.
        /// </summary>
        private void _browser_F5(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.ActiveRecord == null || (oBrowse.DataGrid.ActiveRecord.RecordType != RecordType.DataRecord))
                return;
            DataTable dt3N = dsInth3N.Tables[1];
            DataRow dr3N = ((DataRowView)((DataRecord)oBrowse.DataGrid.ActiveRecord).DataItem).Row;
            // Rows with no code and no stt open nothing.
            if (dr3N["ma"].ToString().Trim() == "" && dr3N["stt"] == DBNull.Value)
                return;
            
            DataTable dtFind = null;
            // Quotes in the key values are doubled for the Select expression.
            var rows = dt3N.Select("ma0='" + dr3N["ma0"].ToString().Replace("'", "''") + "' and ma1='" + dr3N["ma1"].ToString().Replace("'", "''") + "'");
            if (rows.Any())
                dtFind = rows.CopyToDataTable();
            else
            {
                // With no matching detail rows, an empty table with the same column names keeps
                // the detail grid bindable.
                dtFind = new DataTable();
                for (int i = 0; i < dt3N.Columns.Count; i++)
                {
                    dtFind.Columns.Add(dt3N.Columns[i].ColumnName);
                }
                dtFind.NewRow();
            }
            String sFieldArray = sFieldArrays[4];
            DataView df = dtFind.DefaultView;
            df.Sort = "ngay_ct,stt_ct_nkc,so_ct";
            FormBrowse myBrw = new FormBrowse(SysObj, dtFind.DefaultView, sFieldArray);
            SysFunc.LoadIcon(myBrw.frmBrw);
            myBrw.frmBrw.ShowInTaskbar = false;
            myBrw.frmBrw.EscToClose = true;
            if (M_LAN.Equals("V"))
            {
                myBrw.frmBrw.Title = String.Format("Chi tiết phát sinh của {0} - {1}", dr3N["ma1"].ToString().Trim(), dr3N["ten1"].ToString().Trim());
            }
            else
            {
                myBrw.frmBrw.Title = String.Format("Details arising of  {0} - {1}", dr3N["ma1"].ToString().Trim(),dr3N["ten2"].ToString().Trim());
            }
            myBrw.frmBrw.Title = SysFunc.Cat_Dau(myBrw.frmBrw.Title);

            // Tính toán lại giá trị bình quân cho giá
            decimal tien_nhap = 0, tien_nt = 0, tien0 = 0, tien_nt0 = 0;
            String keyColumnname = "ma0;ma1";
            string valueKeycolumnname = dr3N["ma0"].ToString() + ";" + dr3N["ma1"].ToString();

            decimal flagvalue = SumFunction(dt3N, "sl_nhap", keyColumnname, valueKeycolumnname);

            if (flagvalue != 0)
            {
                tien_nhap = SumFunction(dt3N, "tien_nhap", keyColumnname, valueKeycolumnname) / flagvalue;
                tien_nt = SumFunction(dt3N, "tien_nt_n", keyColumnname, valueKeycolumnname) / flagvalue;
                tien0 = SumFunction(dt3N, "tien0", keyColumnname, valueKeycolumnname) / flagvalue;
                tien_nt0 = SumFunction(dt3N, "tien_nt0", keyColumnname, valueKeycolumnname) / flagvalue;
            }
            myBrw.AddValueSummary(new string[] { "gia", "gia_nt", "gia0", "gia_nt0" }, 
                                                new string[] { tien_nhap.ToString(sIp_gia), 
                                                    tien_nt.ToString(sIp_gia_nt),
                                                    tien0.ToString(sIp_gia),
                                                    tien_nt0.ToString(sIp_gia_nt)});

            myBrw.frmBrw.LanguageID = "Inth3N_2";  
            myBrw.ShowDialog();
           
        }

        /// <summary>
        /// Sums a decimal column over the rows whose two key columns equal the two values. Both
        /// lists are split on semicolons. The key columns must be string-typed and the summed
        /// column decimal-typed for the Field casts, and null amounts are skipped by Sum.
        /// </summary>
        private decimal SumFunction(DataTable datatable, string columnname, string strKey, string valueKey)
        {
            decimal result = 0;
            string[] key = strKey.Split(';');
            string[] value = valueKey.Split(';');
            decimal? compareresult = datatable.AsEnumerable()
                    .Where(b => (string)b.Field<string>(key[0]) == value[0] && (string)b.Field<string>(key[1]) == value[1])
                    .Sum(x => x.Field<decimal?>(columnname));
            if (compareresult != null)
                result = ParseDecimal(compareresult, 0);
            return result;
        }

        /// <summary>
        /// A summary calculator that adds numeric cell values only for records whose ma cell is
        /// non-blank after trimming. The running total is reset in BeginCalculation and returned by
        /// EndCalculation.
        /// </summary>
        private class SumIfSummaryCalculator : SummaryCalculator
        {
            decimal nSum;
            public SumIfSummaryCalculator() { }
            public override string Description
            {
                get { return "Sum"; }
            }
            public override string DisplayName
            {
                get { return "Sum"; }
            }
            public override string Name
            {
                get { return "Sum"; }
            }
            public override void Aggregate(object dataValue, SummaryResult summaryResult, Record record)
            {
                decimal nDataValue;
                string sKey = "";
                // The record must be a DataRecord with a ma cell; trimming makes all-space codes
                // count as blank.
                sKey = ((record as DataRecord).Cells["ma"].Value).ToString().Trim();

                if (ToDecimal(dataValue, out nDataValue, summaryResult, record))
                {
                    if (sKey.Length > 0)
                        nSum += nDataValue;
                }
            }

            public override void BeginCalculation(SummaryResult summaryResult)
            {
                nSum = 0;
            }

            public override bool CanProcessDataType(Type dataType)
            {
                Type dataTypeNoNullable = CoreUtilities.GetUnderlyingType(dataType);
                return Utilities.IsNumericType(dataTypeNoNullable);
            }

            public override object EndCalculation(SummaryResult summaryResult)
            {
                return nSum;
            }
            public bool IsNullOrEmpty(object value)
            {
                if (value == null || System.DBNull.Value == value)
                    return true;
                string stringValue = value as string;
                if (stringValue != null && stringValue.Length == 0)
                    return true;
                return false;
            }
            /// <summary>
            /// Decimals are accepted directly. Null, DBNull, empty strings, and NaN or infinite
            /// double and float values are rejected. Other values are converted through
            /// CoreUtilities.ConvertDataValue and accepted only if the result is a decimal.
            /// </summary>
            private bool ToDecimal(object val, out decimal number, SummaryResult summaryResult, Record record)
            {
                number = 0;

                if (IsNullOrEmpty(val))
                    return false;
                if (false == val is decimal) // Unless it's a decimal, it could be a 64 or 32-bit double or float which could be NaN.
                {
                    if (val is double && Double.IsNaN((double)val))
                        return false;
                    if (val is double && (Double.IsNaN((double)val) ||
                          Double.IsInfinity((double)val)))
                        return false;
                    if (val is float && (Single.IsNaN((float)val) ||
                          Single.IsInfinity((float)val)))
                        return false;
                    val = CoreUtilities.ConvertDataValue(val, typeof(Decimal), null, null);
                }
                if (val is decimal)
                {
                    number = (decimal)val;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Prints the report file named in rep_file. The dataset's first table holds the table-0
        /// rows whose stt is not 0, and its second table is a copy of the header table.
        /// </summary>
        private void _browser_F7(object sender, EventArgs e)
        {
            ReportManager rep = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());
            // The grid and the dataset are passed by reference before any rows are selected, so
            // the rows read below come from the dataset as this call leaves it.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsInth3N, 0);
            DataTable dtIn = null;
            var rows = dsInth3N.Tables[0].Select("stt<>0");
            if (rows.Any())
                dtIn = rows.CopyToDataTable();
            else
            {
                // With no rows to print, an empty table with the same column names is sent so the
                // report still receives its first table.
                dtIn = new DataTable();
                for (int i = 0; i < dsInth3N.Tables[0].Columns.Count; i++)
                {
                    dtIn.Columns.Add(dsInth3N.Tables[0].Columns[i].ColumnName);
                }
                dtIn.NewRow();
            }
            
            DataSet myDS = new DataSet();
            myDS.Tables.Add(dtIn);
            // A copy is added because a DataTable can belong to only one DataSet, and dtInfo is
            // reused by later prints.
            myDS.Tables.Add(dtInfo.Copy());
            rep.Preview(myDS);
            SysFunc.ResetFilter(ref myDS, 0);
        }
    }
}

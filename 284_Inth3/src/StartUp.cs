/*
 * Runs one report from start to finish: reads the command settings row for the menu id, shows a
 * filter dialog, builds a filter expression and parameters for the command's stored procedure,
 * runs it, and shows the first result table in a browse grid with totals read from the third
 * table. The filter table is appended to the result set. The query command, the field lists and
 * the result set stay in fields, so the grid's CTRL_R, F5 and F7 handlers can rerun the query,
 * open the detail rows from the second table, or preview a printed report. Each early return and
 * the normal end shut the application down unless the process carries the host name checked here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Infragistics;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor.SM.FormBrowse;
using System.Data.SqlClient;

namespace Inth3
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Show overwrites this with the M_MA_NT0 option.
        /// </summary>
        public static string Ma_nt0 = "VND";
        /// <summary>
        /// Result set of the stored procedure: table 0 feeds the grid, table 1 holds detail rows
        /// for F5, and row 0 of table 2 holds the totals; dtFilter is appended after these.
        /// </summary>
        private DataSet dsInth3;
        /// <summary>
        /// Settings row for the menu id; the columns read here are bar/bar2, store_proc,
        /// Vbrowse1/2, Ebrowse1/2 and rep_file.
        /// </summary>
        private DataRow drCommandInfo;
        /// <summary>
        /// One-row header table with the code and name captions in both languages plus the date
        /// range; F7 hands a copy of it to the report.
        /// </summary>
        private DataTable dtInfo;
        private DataTable dtFilter;
        private FormBrowse oBrowse;
        /// <summary>
        /// Grid field lists split on '|': entries 0 to 3 are chosen by ct_theo for the main grid,
        /// and entry 4 is used for the detail grid.
        /// </summary>
        private string[] sFieldArrays;
        /// <summary>
        /// Kept after Show so that CTRL_R can rerun exactly the same procedure with the same
        /// parameter values.
        /// </summary>
        private SqlCommand cmdQuery;
        private Inth3Loc loc;
        /// <summary>
        /// Number formats from the options; sIp_sl, sIp_tien and sIp_tien_nt format the quantity
        /// and the two amount totals.
        /// </summary>
        string sIp_gia;
        string sIp_gia_nt;
        string sIp_tien;
        string sIp_tien_nt;
        string sIp_sl;
        string sNum_separator;
        /// <summary>
        /// Show runs on a new StartUp, so all the state fields belong to that new object and not to
        /// the instance Run was called on.
        /// </summary>
        public override void Run()
        {
            Namespace = "Inth3";
            (new StartUp()).Show(Menu_Id);
        }
        private void Show(string id)
        {
            // With no settings row for the id, nothing else can be built, so the run ends at once.
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);
            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");

            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                // When the process has this host name, closing is left to that host; otherwise the
                // whole application shuts down.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                {
                    System.Windows.Application.Current.Shutdown();
                }
                return;
            }

            // The row for this table is added in the ct_theo switch below, once the grouping is
            // known.
            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ma", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ma2", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ten", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ten2", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));

            // If one option read throws, the strings after it stay null; decimal.ToString(null)
            // then falls back to the general format.
            try
            {
                sNum_separator = ((string)SysObj.GetOption("M_NUM_SEPARATOR"));

                sIp_gia = ((string)SysObj.GetOption("M_IP_GIA"));
                sIp_gia_nt = ((string)SysObj.GetOption("M_IP_GIA_NT"));
                sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
                sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
                sIp_sl = (string)SysObj.GetOption("M_IP_SL");
            }
            catch (Exception) { }
            
            // Starting filter row, in column order: loai_bc 2, ct_theo 1, gd 0, and empty
            // customer, item, warehouse and unit codes.
            dtFilter = new DataTable("Filter");
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("loai_bc", typeof(int)), new DataColumn("ct_theo", typeof(int)) });
            //Loai Giao dich
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("gd") });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ma_kh") });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ma_vt") });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ma_kho") });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ma_dvcs") });
            dtFilter.Rows.Add(new object[] { 2, 1, 0, "", "", "", "" });

            loc = new Inth3Loc();
            loc.DisplayLanguage = M_LAN;
            loc.DataContext = dtFilter;
            loc.BindingSysObj = SysObj;
            loc.Title = M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau(drCommandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString());
            LorlaNor.SysFunc.LoadIcon(loc);
            // Only an explicit false from the dialog ends the run; a null result carries on with
            // the query.
            if (loc.ShowDialog() == false)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                {
                    System.Windows.Application.Current.Shutdown();
                }
                return;
            }
            dtFilter.Rows[0]["ma_dvcs"] = loc.txtMaDVCS.Text.Trim();
            // the window binds nothing to dtFilter: its choices are copied as 119_Inth3N does
            dtFilter.Rows[0]["ma_kh"] = loc.txtMa_kh.Text.Trim();
            dtFilter.Rows[0]["ma_vt"] = loc.txtMa_vt.Text.Trim();
            dtFilter.Rows[0]["ma_kho"] = loc.txtMaKho.Text.Trim();
            dtFilter.Rows[0]["loai_bc"] = loc.cboloai_bc.Value;
            dtFilter.Rows[0]["ct_theo"] = loc.cbCt_theo.Value;

            #region Parameters
            // These trimmed copies feed the filter text; ct_theo is kept as text for the switch
            // that picks the grid fields.
            string ma_kh = dtFilter.Rows[0]["ma_kh"].ToString().Trim();
            string ma_vt = dtFilter.Rows[0]["ma_vt"].ToString().Trim();
            string ma_kho = dtFilter.Rows[0]["ma_kho"].ToString().Trim();
            string ma_dvcs = dtFilter.Rows[0]["ma_dvcs"].ToString().Trim();
            string ct_theo = dtFilter.Rows[0]["ct_theo"].ToString();
            // Starting from "1=1" lets every condition be appended as " AND ..."; for example,
            // customer code KH'01 adds " AND ma_kh LIKE 'KH''01%'", with the quote doubled and a
            // prefix match.
            string advance = "1=1";
            
            
            // Convert.ToInt16 turns a null value into 0, so an empty transaction box adds no
            // condition.
            if (Convert.ToInt16(loc.txtMa_gd.Value) != 0)
            {
                advance += " AND ma_gd = " + loc.txtMa_gd.Value.ToString();
            }
            //ct_dc =0 ==> khong dieu chinh tai khoan.
            if (loc.txtPs_dc.Value.ToString() == "0")
            {
                // The condition is added only when the box holds 0, which gives "ct_dc = 0"; any
                // other value leaves ct_dc unfiltered.
                advance += " AND ct_dc = " + loc.txtPs_dc.Value.ToString();
            }
            if (ma_kh.Length > 0)
            {
                advance += " AND ma_kh LIKE '" + ma_kh.Replace("'", "''") + "%'";
            }
            if (ma_vt.Length > 0)
            {
                advance += " AND ma_vt LIKE '" + ma_vt.Replace("'", "''") + "%'";
            }
            if (ma_kho.Length > 0)
            {
                advance += " and ma_kho Like '" + ma_kho.Replace("'", "''") + "%'";
            }
            if (ma_dvcs.Length > 0)
            {
                // The unit filter works through warehouses: it keeps rows whose warehouse belongs
                // to a unit whose code starts with the given text.
                advance += " and ma_kho IN (SELECT ma_kho from dmkho WHERE ma_dvcs Like '" + ma_dvcs.Replace("'", "''") + "%')";
            }
            // The dialog's own advanced filter is appended only when it holds more than the
            // trivial "1=1".
            if (loc.AdvanceFilter != null && loc.AdvanceFilter.Length != 0 && !loc.AdvanceFilter.Equals("1=1"))
                advance += " AND " + loc.AdvanceFilter;

            #endregion

            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            // loai_bc and ct_theo are sent as text; the dates go as SmallDateTime straight from
            // the date boxes.
            cmdQuery.Parameters.Add("@loai_bc", SqlDbType.VarChar).Value = dtFilter.Rows[0]["loai_bc"].ToString().Trim();
            cmdQuery.Parameters.Add("@ct_theo", SqlDbType.VarChar).Value = dtFilter.Rows[0]["ct_theo"].ToString().Trim();

            cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = loc.txtNgay_ct1.Value;
            cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = loc.txtNgay_ct2.Value;
            cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = advance;

            // The flag parameter is sent only when a customer code was typed; otherwise it is left
            // out of the call entirely.
            if (loc != null && !string.IsNullOrEmpty(loc.txtMa_kh.Text.Trim()))
            {
                cmdQuery.Parameters.Add("@is_inbk3x", SqlDbType.Bit).Value = true;
            }

            dsInth3 = SysObj.ExcuteReader(cmdQuery);

            // An empty or missing result ends the run the same way as a cancelled dialog.
            if (dsInth3 == null || dsInth3.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                {
                    System.Windows.Application.Current.Shutdown();
                }
                return;
            }
            // A DataTable can belong to only one DataSet, so CTRL_R must move this table into each
            // fresh result set instead of adding it again.
            dsInth3.Tables.Add(dtFilter);
            #region Browse fields
            // Language V uses the Vbrowse lists and any other language uses the Ebrowse lists;
            // report form 0 takes list 1 and any other value takes list 2.
            if (M_LAN.Equals("V"))
            {
                if (Convert.ToInt16(loc.txtMau_bc.Value) == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            }
            else
            {
                if (Convert.ToInt16(loc.txtMau_bc.Value) == 0)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
            }
            DateTime Ngay_ct1 = Convert.ToDateTime(loc.txtNgay_ct1.Value);
            DateTime Ngay_ct2 = Convert.ToDateTime(loc.txtNgay_ct2.Value);
            string strColumnName = "";
            // ct_theo picks the grouping: 1 items, 2 customers, 3 jobs, anything else reasons; for
            // example "2" takes sFieldArrays[1] and the customer captions. The chosen list needs
            // at least four '|' parts, and five for F5.
            switch (ct_theo)
            {
                case "1":
                    strColumnName = sFieldArrays[0];
                    dtInfo.Rows.Add(new object[] { "MÃ VẬT TƯ", "ITEM ID", "TÊN VẬT TƯ", "ITEM NAME", Ngay_ct1, Ngay_ct2 });
                    break;
                case "2":
                    strColumnName = sFieldArrays[1];
                    dtInfo.Rows.Add(new object[] { "MÃ KHÁCH HÀNG", "CUSTOMER ID", "TÊN KHÁCH HÀNG", "CUSTOMER NAME", Ngay_ct1, Ngay_ct2 });
                    break;
                case "3":
                    strColumnName = sFieldArrays[2];
                    dtInfo.Rows.Add(new object[] { "MÃ DỰ ÁN", "JOB ID", "TÊN DỰ ÁN", "JOB NAME", Ngay_ct1, Ngay_ct2 });
                    break;
                default:
                    strColumnName = sFieldArrays[3];
                    dtInfo.Rows.Add(new object[] { "MÃ NHẬP XUẤT", "REASON CODE", "TÊN NHẬP XUẤT", "REASON NAME", Ngay_ct1, Ngay_ct2 });
                    break;
            }
              
            #endregion

            // The grid shows the default view of table 0, so its row filter is what CTRL_R and F7
            // work from.
            oBrowse = new FormBrowse(SysObj, dsInth3.Tables[0].DefaultView, strColumnName);

            oBrowse.F5 += new FormBrowse.GridKeyUp_F5(_browser_F5);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(_browser_F7); 
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            // The totals row puts the label under the name column and the table 2 totals under
            // quantity and amounts; ParseDecimal turns unreadable values into 0.
            oBrowse.AddValueSummary(new string[] { M_LAN.Equals("V") ? "ten" : "ten2", "so_luong", "tien", "tien_nt" },
                new string[] { M_LAN.Equals("V") ? "Tổng cộng:" : "Total:", ParseDecimal(dsInth3.Tables[2].Rows[0]["so_luong"], 0).ToString(sIp_sl), ParseDecimal(dsInth3.Tables[2].Rows[0]["tien"], 0).ToString(sIp_tien), ParseDecimal(dsInth3.Tables[2].Rows[0]["tien_nt"], 0).ToString(sIp_tien_nt) });

            LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = M_LAN;
            oBrowse.frmBrw.Title = M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau(drCommandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString());
            oBrowse.SetRowColorByTag("tag", "0");
            oBrowse.frmBrw.LanguageID = "Inth3_1";
            // The grid is modal; when it closes, the shutdown check below ends the run.
            oBrowse.ShowDialog();

            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
            {
                System.Windows.Application.Current.Shutdown();
            }
        }
        /// <summary>
        /// When obj is null, the default's own text is parsed, so the default comes back. When the
        /// text does not parse, TryParse leaves 0 rather than the default: DBNull gives "" and
        /// therefore 0.
        /// </summary>
        public decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal result = defaultvalue;

            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out result);

            return result;
        }

        /// <summary>
        /// Reruns the stored command with its original parameters, then rebinds the grid and
        /// rebuilds the totals while trying to keep the same active row position.
        /// </summary>
        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet newDsInth3 = SysObj.ExcuteReader(cmdQuery);

            // If either set is missing, the grid keeps its current data untouched.
            if (dsInth3 == null || newDsInth3 == null) return;

            string filter = dsInth3.Tables[0].DefaultView.RowFilter;

            // The active row is remembered by position only, so after the refresh the same index
            // may point at a different row.
            DataRecord activeRecord = this.oBrowse.ActiveRecord as DataRecord;
            int index = 0;

            if (activeRecord != null)
            {
                index = activeRecord.Index;   
            }

            // This moves every table past the new set's count; i stays fixed because RemoveAt
            // shifts the rest down. For example, with 3 new tables and 4 old ones, table 3
            // (dtFilter) moves once and the loop stops.
            for (int i = newDsInth3.Tables.Count; i < dsInth3.Tables.Count; )
            {
                DataTable dt = dsInth3.Tables[i];
                dsInth3.Tables.RemoveAt(i);
                newDsInth3.Tables.Add(dt);
            }

            dsInth3 = newDsInth3;

            oBrowse.DataGrid.DataSource = dsInth3.Tables[0].DefaultView;
            // Old summary definitions are cleared before the totals row is added again; otherwise
            // a second row would stack on top.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            // The index is restored only if it is still inside the reloaded record count.
            if (index < this.oBrowse.DataGrid.Records.Count && this.oBrowse.DataGrid.Records.Count > 0)
            {
                oBrowse.DataGrid.ActiveRecord = (Record)this.oBrowse.DataGrid.Records[index];
            }
            oBrowse.AddValueSummary(new string[] { M_LAN.Equals("V") ? "ten" : "ten2", "so_luong", "tien", "tien_nt" },
                        new string[] { M_LAN.Equals("V") ? "Tổng cộng:" : "Total:", ParseDecimal(dsInth3.Tables[2].Rows[0]["so_luong"], 0).ToString(sIp_sl), ParseDecimal(dsInth3.Tables[2].Rows[0]["tien"], 0).ToString(sIp_tien), ParseDecimal(dsInth3.Tables[2].Rows[0]["tien_nt"], 0).ToString(sIp_tien_nt) });

        }
        /// <summary>
        /// Opens a second grid with the detail rows from table 1 that share the active row's ma0
        /// and ma1 values.
        /// </summary>
        void _browser_F5(object sender, EventArgs e)
        {
            // Group and summary records have no DataRowView behind them, so only plain data
            // records go on.
            if (oBrowse.DataGrid.ActiveRecord == null || oBrowse.DataGrid.ActiveRecord.RecordType != RecordType.DataRecord)
            {
                return;
            }

            DataTable dtChitiet = dsInth3.Tables[1];
            DataRow drView = ((oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView).Row;
            // A row with a blank ma and a null stt has no details to show.
            if (drView["ma"].ToString().Trim() == "" && drView["stt"] == DBNull.Value) return;

            DataTable table = null;
            var query = from b in dtChitiet.Select("ma0='" + drView["ma0"].ToString() + "' and ma1='" + drView["ma1"].ToString() + "'") select b;
            // CopyToDataTable throws on an empty sequence, so no match instead yields an empty
            // table with the same column names, all typed as string.
            if (query.Any() == true)
                table = query.CopyToDataTable<DataRow>();
            else
            {
                table = new DataTable();
                for (int i = 0; i < dtChitiet.Columns.Count; i++)
                {
                    table.Columns.Add(dtChitiet.Columns[i].ColumnName);  
                }
                table.NewRow();
            }

            string columnsName = sFieldArrays[4];
            DataView dv = table.DefaultView;
            // Details are listed by date, then stt_ct_nkc, then so_ct.
            dv.Sort = "ngay_ct, stt_ct_nkc, so_ct";
            FormBrowse oFrm = new FormBrowse(SysObj, table.DefaultView, columnsName);
            LorlaNor.SysFunc.LoadIcon(oFrm.frmBrw);
            oFrm.frmBrw.EscToClose = true;
            oFrm.frmBrw.ShowInTaskbar = false;

            if (M_LAN.Equals("V"))
                oFrm.frmBrw.Title = String.Format("Chi tiết phát sinh của {0} - {1}", drView["ma1"].ToString().Trim(), drView["ten1"].ToString().Trim());
            else
                oFrm.frmBrw.Title = String.Format("Details arising of {0} - {1}", drView["ma1"].ToString().Trim(), drView["ten2"].ToString().Trim());
            // Cat_Dau is applied to the finished title in both languages.
            oFrm.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(oFrm.frmBrw.Title);

            String strAdvance = "ma0;ma1";
            string strValueAdvance = drView["ma0"].ToString()+";" +drView ["ma1"].ToString();
            decimal sl_nx = SumFunction(dtChitiet,"sl_xuat" , strAdvance, strValueAdvance);
            oFrm.frmBrw.LanguageID = "Inth3_2";
            oFrm.ShowDialog();
        }
        /// <summary>
        /// Sums a nullable decimal column over the rows whose two key columns equal the two values;
        /// both strings are split on ';'. For example, keys "ma0;ma1" with values "A;B" match rows
        /// where ma0 is A and ma1 is B. The key columns must hold strings for Field&lt;string&gt;
        /// to read them.
        /// </summary>
        private decimal SumFunction(DataTable datatable, string columnname, string strKey, string valueKey)
        {
            decimal d = 0;
            string[] _key = strKey.Split(';');
            string[] _value = valueKey.Split(';');
            var b = datatable.AsEnumerable().Where(x => x.Field<string>(_key[0]) == _value[0] && x .Field<string>(_key[1])==_value[1]).Sum(x => x.Field<decimal?>(columnname));
            if (b.HasValue)
            {
                d = ParseDecimal(b, 0);
            }
            return d;
        }
        /// <summary>
        /// Builds the print data from the grid's rows and passes it to the report file named in
        /// rep_file.
        /// </summary>
        void _browser_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager rptManager = new SmReport.ReportManager(SysObj, drCommandInfo["rep_file"].ToString());
            // dsInth3 is passed by reference, so after this call it may refer to a different
            // DataSet.
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsInth3, 0);
            DataTable table = null;
            // Only rows whose stt is not 0 go to the report; with none, an empty table with the
            // same column names is used.
            var query = from table0 in dsInth3.Tables[0].Select("stt<>0") select table0;

            if (query.Any() == true)
                table = query.CopyToDataTable<DataRow>();
            else
            {
                table = new DataTable();
                for (int i = 0; i < dsInth3.Tables[0].Columns.Count;i++)
                {
                    table.Columns.Add(dsInth3.Tables[0].Columns[i].ColumnName);
                }
                table.NewRow();
            }
            DataSet dsReport = new DataSet();
            dsReport.Tables.Add(table);
            // A copy is added because dtInfo itself would stay bound to the first report set, and
            // adding it on a later F7 would throw.
            dsReport.Tables.Add(dtInfo.Copy());
            

            rptManager.Preview(dsReport);
            // The filter is reset after the preview closes.
            LorlaNor.SysFunc.ResetFilter(ref dsReport, 0);
        }

        /// <summary>
        /// A grid summary that adds up numeric values only for records whose "ma" cell is not
        /// blank, so rows without a code stay out of the total.
        /// </summary>
        class SumIfSummaryCalculator : SummaryCalculator
		{
			public SumIfSummaryCalculator()
			{
				this.nSum = 0;
			}
			//
			// Summary description:
			//     Called after all the rows in the <see cref="T:Infragistics.Windows.DataPresenter.DataPresenterBase"/> have
			//     been aggregated to allow the summary calculator to return the calculated result
			//     back to the summary result.
			//
			// Parameters:
			//   summaryResult:
			//     The<see cref="T:Infragistics.Windows.DataPresenter.SummaryResult"/> that is to receive the result of this
			//     calculation.
			//
			// Returns:
			//     The aggregated result.
			public override object EndCalculation(SummaryResult summaryResult)
			{
				return this.nSum;
			}

			//
			// Summary description:
			//     Called before all the rows in the data source are aggregated with a <see cref="T:Infragistics.Windows.DataPresenter.SummaryResult"/>
			//     object passed in to the aggregate method used to track the operation and hold
			//     interim results.
			//
			// Parameters:
			//   summaryResult:
			//     This parameter can be used to determine the name of the property on the record
			//     where an aggregation is to take place or to set state information that might
			//     be needed for each aggregations step. You can set any object on the state property
			//     of the summaryResult yourself and then get it back in the aggregation calls.
			public override void BeginCalculation(SummaryResult summaryResult)
			{
				// Resetting here keeps each calculation pass from adding to the previous pass's
				// total.
				this.nSum = 0;
			}

			//
			// Summary description:
			//     Called to aggregate the data from a record.
			//
			// Parameters:
			//   dataValue:
			//     The data value from the record.
			//
			//   summaryResult:
			//     The summary result associated with the particular instance of the summary calculator.
			//
			//   record:
			//     The record being aggregated.
			public override void Aggregate(object dataValue, SummaryResult summaryResult, Record record)
			{
                decimal value;
                DataRecord dataRecord = record as DataRecord;
                // The record must be a DataRecord with an "ma" cell; the value is converted first
                // and then counted only when the code is non-blank.
                string ma = dataRecord.Cells["ma"].Value.ToString().Trim();
				if (ToDecimal(dataValue, out value, summaryResult, record) && ma.Length > 0)
				{
					this.nSum += value;
				}
			}

			//
			// Summary description:
			//     Checks whether the data type specified can be aggregated using this calculator.
			//
			// Parameters:
			//   dataType:
			//     The data type of the data to be aggregated.
			//
			// Returns:
			//     True if the data type can be aggregated otherwise false.
			public override bool CanProcessDataType(Type dataType)
			{
				// Nullable numeric types are accepted through their underlying type.
				Type underlyingType = CoreUtilities.GetUnderlyingType(dataType);
				return Infragistics.Windows.Utilities.IsNumericType(underlyingType);
			}
			//
			// Summary description:
			//     The description for the summary calculator.
			//
			// Returns:
			//     The description for the summary calculator.
			public override string Description
			{
				get
				{
					return "Sum";
				}
			}

			//
			// Summary description:
			//     The DisplayName for the summary calculator shown in the UI.
			//
			// Returns:
			//     The DisplayName for the summary calculator shown in the UI
			public override string DisplayName
			{
				get
				{
					return "Sum";
				}
			}

			//
			// Summary description:
			//     Gets the name of the summary calculator.
			//
			// Returns:
			//     The name of the summary calculator.
            public override string Name
			{
				get
				{
					return "Sum";
				}
			}
			/// <summary>
			/// Running total for the current pass, returned by EndCalculation.
			/// </summary>
			private decimal nSum;

			/// <summary>
			/// Counts null, DBNull and the empty string as empty; a string of spaces is not empty
			/// here.
			/// </summary>
			public bool IsNullOrEmpty(object value)
			{
				if (value == null || DBNull.Value == value)
					return true;

				string strVal = value as string;
				if (null != strVal && 0 == strVal.Length)
					return true;

				return false;
			}

			/// <summary>
			/// Gives true with the value as a decimal, or false for empty values and for NaN or
			/// infinite doubles and floats. For example, a double 2.5 is converted to 2.5m, while
			/// double.NaN is rejected.
			/// </summary>
			private bool ToDecimal(object val, out decimal number, SummaryResult summaryResult, Record record)
			{
				number = 0;

				if (IsNullOrEmpty(val))
					return false;

				// A decimal needs no check and skips the conversion below.
				if (val is decimal)
				{
				}
				else if (val is double)
				{
					double dv = (double)val;

					if (double.IsNaN(dv) || double.IsInfinity(dv))
						return false;
				}
				else if (val is float)
				{
					float dv = (float)val;

					if (float.IsNaN(dv) || float.IsInfinity(dv))
						return false;
				}

				// Any type other than decimal goes through the library converter; a result that is
				// not a decimal is rejected.
				if (!(val is decimal))
					val = CoreUtilities.ConvertDataValue(val, typeof(decimal), null, null);

				if (val is decimal)
				{
					number = (decimal)val;
					return true;
				}

				return false;
			}



		}
    }
}

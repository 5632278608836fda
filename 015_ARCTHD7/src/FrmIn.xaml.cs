/*
 * A WPF dialog that previews, prints, continuously prints and exports to PDF a sales voucher
 * through the GridSearch report control. The constructor copies StartUpTrans.DsTrans into
 * dsSource, adds the columns and one-row lookup tables the layouts read, filters it to the current
 * voucher and keeps a snapshot in dsTmp. Each single-voucher action edits dsSource in order:
 * UpdateInDataV2 recomputes totals and taxes, InsertSubRow appends discount lines and hddt
 * rewrites e-invoice numbers and signs. It then hands the set to GridSearch, and ResetData
 * restores dsSource from dsTmp. Continuous paths build a flattened multi-voucher set through
 * StartUp.GetDsSourceLT and treat it with UpdateInDataLT, InsertRowCT3 and hddtLT instead. The
 * active layout row in GridSearch decides which branch runs, and print counts go back through
 * StartUpTrans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using SmVoucherLib;
using LorlaNor;
using System.Windows.Interop;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using FrmLogin = INCTPXE.FrmLogin;
namespace ARCTHD7
{
    /// <summary>
    /// Interaction logic for FrmIn.xaml
    /// </summary>
    public partial class FrmIn : JalroTra.Form
    {
        /// <summary>
        /// Working data set that every print, preview and export path edits and hands to
        /// GridSearch; header view row 0 is the current voucher. ResetData replaces it with a copy
        /// of dsTmp, so edits from one action do not carry into the next.
        /// </summary>
        DataSet dsSource = new DataSet();
        DataSet DsPrintLT = new DataSet();
        /// <summary>
        /// Snapshot of dsSource taken once in the constructor, after the extra columns and lookup
        /// tables are in place; ResetData copies from it.
        /// </summary>
        DataSet dsTmp = new DataSet();
        /// <summary>
        /// Cache behind M_TEN_CK; the empty string means the option has not been read yet.
        /// </summary>
        string _ten_ck=""; 
        /// <summary>
        /// Set from the constructor argument; Form_Loaded reads it to choose where the default copy
        /// count comes from.
        /// </summary>
        bool IsND51 = false;
        /// <summary>
        /// Builds dsSource in a fixed order: copy DsTrans, add the extra table and columns, filter
        /// to the current voucher, rename the first two tables, add the lookup tables, then
        /// snapshot into dsTmp before UpdateTenTD runs. The renaming must come before the lookup
        /// tables because the buyer tax-code line reads "TablePH" by name.
        /// </summary>
        public FrmIn(bool isND51)
        {
            // GridSearch and the other named controls exist only after InitializeComponent, so it
            // has to come first.
            InitializeComponent();
            this.IsND51 = isND51;
            // With nd51 the report group comes from ma_file of the current DsTrans header, and two
            // report-name patterns are filtered out; otherwise the group is the rep_file entry of
            // CommandInfo.
            if (isND51)
            {
                GridSearch.ReportGroupName = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_file"].ToString();

                GridSearch.DefaultFilter = "report not like 'SOCTHDA_GTGT_XKho%' and report not like 'SOCTHDA_GTGT_HT_EI%'";
            }
            else
                GridSearch.ReportGroupName = StartUpTrans.CommandInfo["rep_file"].ToString();

            // Activating a layout row sets up the copies box and the continuous-view button;
            // double-clicking the preview runs the same path as BtnXem_Click.
            GridSearch.XGReport.RecordActivated += new EventHandler<Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs>(XGReport_RecordActivated);
            GridSearch.ReportPreviewMouseDoubleClick += new SmReport.ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
            // A copy, so the edits below never reach StartUpTrans.DsTrans, which this form still
            // reads for stt_rec, sl_in and row counts.
            dsSource = StartUpTrans.DsTrans.Copy();
            FrmARCTHD7.CalTax(dsSource.Tables[0], dsSource.Tables[1]);
            // A DataTable can belong to only one DataSet, so the table from StartUp.GetDmnt is
            // copied before being added as the third table.
            dsSource.Tables.Add( StartUp.GetDmnt().Copy());

            // Adding a column with a DefaultValue fills it in on every existing row, so each
            // header gets so_lien 1 and so_ct_goc 0. Columns.Add throws DuplicateNameException if
            // DsTrans already has a column of that name.
            DataColumn colsolien = new DataColumn("so_lien", typeof(int));
            colsolien.DefaultValue = 1;
            dsSource.Tables[0].Columns.Add(colsolien);
            DataColumn colsoct0 = new DataColumn("so_ct_goc", typeof(int));
            colsoct0.DefaultValue = 0;
            dsSource.Tables[0].Columns.Add(colsoct0);


            DataColumn colthue_suat = new DataColumn("thue_suat", typeof(int));
            colthue_suat.DefaultValue = 0;
          

            // ban_sao starts empty; the print paths write "BẢN SAO" into it for a repeat print and
            // clear it for an original pass.
            DataColumn colbansao = new DataColumn("ban_sao", typeof(string));
            colbansao.DefaultValue = "";
            dsSource.Tables[0].Columns.Add(colbansao);

            // stt is a string column, so the numbers written below are stored as text such as "1"
            // and "2".
            DataColumn collstt = new DataColumn("stt", typeof(string));
            collstt.DefaultValue = "";
            dsSource.Tables[1].Columns.Add(collstt);

            DataColumn colsolienct = new DataColumn("so_lien", typeof(int));
            colsolienct.DefaultValue = 1;
            dsSource.Tables[1].Columns.Add(colsolienct);

            // Both views show only the voucher whose stt_rec is in row 0 of the DsTrans header
            // view. The rest of the code reads DefaultView[0] as the current voucher and depends
            // on this filter.
            dsSource.Tables[0].DefaultView.RowFilter = " stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.RowFilter = " stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            // Detail lines appear in stt_rec0 order, which is also the printed order until
            // SortData renumbers them.
            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";

            // After the rename, index access and name access both work: Tables[0] is TablePH and
            // Tables[1] is TableCT.
            dsSource.Tables[0].TableName = "TablePH";
            dsSource.Tables[1].TableName = "TableCT";

            // TableInfo, the seller and buyer tax-code tables and FormatsTable are added for the
            // layouts; each is a one-row table whose values come from column defaults.
            dsSource.Tables.Add(CreateTableInfo().Copy());

            dsSource.Tables.Add(CreateTableMST(StartUp.M_MA_THUE, "TableMST_NB").Copy());
            // The buyer's tax code is read from the raw header row at index FrmARCTHD7.iRow, not
            // through the filtered view. Trailing spaces are dropped so they do not become extra
            // digit columns.
            dsSource.Tables.Add(CreateTableMST(dsSource.Tables["TablePH"].Rows[FrmARCTHD7.iRow]["ma_so_thue"].ToString().TrimEnd(), "TableMST_NM").Copy());

            CreateFormatMoney(dsSource) ;

            #region Add column
            // These columns are added only when missing, so layouts bound to dvt and so_luong find
            // them even when DsTrans lacks them; their values stay DBNull.
            if (!dsSource.Tables["TableCT"].Columns.Contains("dvt")) dsSource.Tables["TableCT"].Columns.Add("dvt" , typeof(string));
            if (!dsSource.Tables["TableCT"].Columns.Contains("so_luong")) dsSource.Tables["TableCT"].Columns.Add("so_luong", typeof(int));
            for (int i = 0; i < (int)dsSource.Tables["TableCT"].DefaultView.Count; i++)
            {
                dsSource.Tables["TableCT"].DefaultView[i]["stt"] = i + 1;
            }
            #endregion

            // DataSet.Copy carries data and schema but not DefaultView filter or sort settings, so
            // all three view settings are set again on the copy. UpdateTenTD runs after the
            // snapshot, so the names it fills in are not in dsTmp, and ResetData has to call it
            // again.
            dsTmp = dsSource.Copy();
            dsTmp.Tables[0].DefaultView.RowFilter = " stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsTmp.Tables[1].DefaultView.RowFilter = " stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsTmp.Tables[1].DefaultView.Sort = "stt_rec0";

            UpdateTenTD();
            GridSearch.DSource = dsSource;
            
            // With M_LAN "V" the export caption is read through GetSysVar, otherwise through
            // GetSysVar2.
            if (JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V"))
            {
                btnExport.Content = JalroTra.StartupBase.SysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            }
            else
            {
                btnExport.Content = JalroTra.StartupBase.SysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
            }
           
        }
        
        /// <summary>
        /// Spreads a tax code over one string column per character, so a layout can print each
        /// digit in its own box. The columns are m1…mN for the N characters, then empty columns up
        /// to m14, giving at least 14 columns; a longer code gives exactly N. Example: "0123456789"
        /// gives m1="0" … m10="9" and m11…m14 empty, and an empty code gives m1…m14 all empty.
        /// </summary>
        public static DataTable CreateTableMST(string ma_so_thue, string tablename)
        {
            System.Data.DataTable table = new System.Data.DataTable();
            table.TableName=tablename;
            int mstLength = ma_so_thue.Length;
            int i = -1;
            System.Data.DataColumn col = null;
            // After this loop i equals the code length, which is where the padding loop picks up
            // the numbering.
            for ( i= 0; i < mstLength; i++)
            {
                col = new DataColumn("m" + (i + 1).ToString().Trim(), typeof(string));
                col.DefaultValue = ma_so_thue.Substring(i, 1);

                table.Columns.Add(col);

            }
            while (i<14)
            {
                col = new DataColumn("m" + (i + 1).ToString().Trim(), typeof(string));
                col.DefaultValue = "";

                table.Columns.Add(col);
                i++;
            }
            // NewRow takes every column's DefaultValue, so the single row holds the characters
            // without any explicit assignment.
            DataRow dr = table.NewRow();

            table.Rows.Add(dr);
            return table;
        }

        /// <summary>
        /// Fills the name columns of the detail lines from v_ct21 for the current voucher. For each
        /// result row it scans every detail row, across all vouchers in the table and not just the
        /// filtered view, and copies a name wherever the trimmed code matches. A later result row
        /// with the same code overwrites an earlier one. Each name column is handled only if the
        /// detail table has it. AcceptChanges then leaves the filled names as unchanged data.
        /// </summary>
        private void UpdateTenTD()
        {
            string ma_ct = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
            string strSQLQuery = @" select ma_phi_i,ma_td_i,ma_td2_i,ma_td3_i,ten_phi, ten_td , ten_td2 ,ten_td3 
                               from v_ct21
                               where  stt_rec= @stt_rec";
            System.Data.SqlClient.SqlCommand strSQLCommand = new System.Data.SqlClient.SqlCommand(strSQLQuery);
            // The voucher key is passed as a parameter rather than pasted into the SQL text.
            strSQLCommand.Parameters.Add("@stt_rec", System.Data.SqlDbType.NVarChar).Value = ma_ct;
            DataTable dt = new DataTable();
            // The result table is copied out of the returned DataSet so it no longer belongs to
            // it.
            dt = DataProvider.FillCommand(JalroTra.StartupBase.SysObj, strSQLCommand).Tables[0].Copy();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                for (int j = 0; j < dsSource.Tables[1].Rows.Count; j++)
                {
                    if (dsSource.Tables[1].Columns.Contains("ten_phi")) if (dsSource.Tables[1].Rows[j]["ma_phi_i"].ToString().Trim().Equals(dt.Rows[i]["ma_phi_i"].ToString().Trim()))
                        {
                            dsSource.Tables[1].Rows[j]["ten_phi"] = dt.Rows[i]["ten_phi"];
                        }
                    if (dsSource.Tables[1].Columns.Contains("ten_td")) if (dsSource.Tables[1].Rows[j]["ma_td_i"].ToString().Trim().Equals(dt.Rows[i]["ma_td_i"].ToString().Trim()))
                        {
                            dsSource.Tables[1].Rows[j]["ten_td"] = dt.Rows[i]["ten_td"];
                        }
                    if (dsSource.Tables[1].Columns.Contains("ten_td2")) if (dsSource.Tables[1].Rows[j]["ma_td2_i"].ToString().Trim().Equals(dt.Rows[i]["ma_td2_i"].ToString().Trim()))
                        {
                            dsSource.Tables[1].Rows[j]["ten_td2"] = dt.Rows[i]["ten_td2"];
                        }
                    if (dsSource.Tables[1].Columns.Contains("ten_td3")) if (dsSource.Tables[1].Rows[j]["ma_td3_i"].ToString().Trim().Equals(dt.Rows[i]["ma_td3_i"].ToString().Trim()))
                        {
                            dsSource.Tables[1].Rows[j]["ten_td3"] = dt.Rows[i]["ten_td3"];
                        }
                }
            }
            dsSource.Tables[1].AcceptChanges();
        }

        /// <summary>
        /// Prepares a continuous-view set for ARCTHD7 layouts. Each row of table1 takes its
        /// after-discount totals from t_tien_nt2 and t_tien2. When ma_gd contains the character '2'
        /// or '5' anywhere (for example "2", "5" or "25"), tien is replaced by tien_tt.
        /// AcceptChanges then marks all rows unchanged.
        /// </summary>
        private void UpdateDataXemLT(DataSet ds)
        {
            DataTable table = ds.Tables["table1"];
            foreach (DataRow row in table.Rows)
            {
                row["t_tien_sau_ck_nt"] = row["t_tien_nt2"];
                row["t_tien_sau_ck"] = row["t_tien2"];
                row["so_seri"] = row["so_seri"];
               
                if (row["ma_gd"].ToString().IndexOfAny(new char[] {'2','5'}) >= 0)
                    row["tien"] = row["tien_tt"];
            }
            table.AcceptChanges();
        }
        /// <summary>
        /// Builds the one-row company table the layouts read: phone, tax code, name and address
        /// from StartUp and the system variables, and bank account and tax office from options.
        /// Name and tax office are upper-cased. The values reach the row through DefaultValue when
        /// NewRow is called.
        /// </summary>
        private System.Data.DataTable CreateTableInfo()
        {
            System.Data.DataTable table = new System.Data.DataTable();
            table.TableName = "TableInfo";
            System.Data.DataColumn col = new DataColumn("M_PHONE", typeof(String));
            col.DefaultValue = StartUp.M_PHONE;

            table.Columns.Add(col);
            col = new DataColumn("M_MST", typeof(String));
            col.DefaultValue = StartUp.M_MA_THUE;

            table.Columns.Add(col);



            col = new DataColumn("M_Ten_CTY", typeof(String));
            col.DefaultValue = JalroTra.StartupBase.SysObj.GetSysVar("M_Ten_CTY").ToString().ToUpper();

            table.Columns.Add(col);


            col = new DataColumn("M_DIA_CHI", typeof(String));
            col.DefaultValue = JalroTra.StartupBase.SysObj.GetSysVar("M_DIA_CHI").ToString();

            table.Columns.Add(col);

            col = new DataColumn("M_TK_NH", typeof(String));
            col.DefaultValue = JalroTra.StartupBase.SysObj.GetOption("M_TK_NH").ToString();
            table.Columns.Add(col);

            col = new DataColumn("M_CUC_THUE", typeof(String));
            col.DefaultValue = JalroTra.StartupBase.SysObj.GetOption("M_CUC_THUE").ToString().ToUpper();
            table.Columns.Add(col);

            DataRow dr = table.NewRow();

            table.Rows.Add(dr);
            return table;
        }

        /// <summary>
        /// Appends discount lines to the current voucher in dsSource, then renumbers the lines. It
        /// reads header totals through view row 0, so the view filters set in the constructor or in
        /// ResetData must be in place. Which kind of discount row it adds depends on M_THEM_CK_HDDT
        /// and StartUp.M_MUTI_TAX_HDDT, as traced below.
        /// </summary>
        private void InsertSubRow()
        {

            // The after-discount totals are overwritten with t_tien_nt2 and t_tien2 before any
            // discount row is built.
            dsSource.Tables[0].DefaultView[0]["t_tien_sau_ck_nt"] = dsSource.Tables[0].DefaultView[0]["t_tien_nt2"];
            dsSource.Tables[0].DefaultView[0]["t_tien_sau_ck"] = dsSource.Tables[0].DefaultView[0]["t_tien2"];
            dsSource.Tables[0].DefaultView[0]["so_seri"] = dsSource.Tables[0].DefaultView[0]["so_seri"];
            
            string stt_rec = dsSource.Tables["TablePH"].DefaultView[0]["stt_rec"].ToString();
            // When ma_gd contains '2' or '5', every visible line prints tien_tt in its tien
            // column.
            foreach (DataRowView row in dsSource.Tables[1].DefaultView)
            {
                if(dsSource.Tables[0].DefaultView[0]["ma_gd"].ToString().IndexOfAny(new char[] {'2','5'})>=0)
                    row["tien"] = row["tien_tt"];
            }


            // A row with stt_rec0 -1 marks an added discount line, and new rows are added only
            // when no visible line carries that mark. SortData at the end rewrites stt_rec0 to 1,
            // 2, 3…, so the mark is gone after this call. A caller that runs passes in a loop has
            // to track that itself, as the print loops do with their hoadondientu flag.
            if (dsSource.Tables[1].DefaultView.Cast<System.Data.DataRowView>().All(x => x["stt_rec0"].ToString() != "-1"))
            {
                // A DBNull total counts as 0, and ParseDecimal also yields 0 for text that does
                // not parse.
                decimal t_ck = ParseDecimal(dsSource.Tables[0].DefaultView[0]["t_ck"] is DBNull ? 0 : dsSource.Tables[0].DefaultView[0]["t_ck"], 0);
                decimal t_ck_nt = ParseDecimal(dsSource.Tables[0].DefaultView[0]["t_ck_nt"] is DBNull ? 0 :dsSource.Tables[0].DefaultView[0]["t_ck_nt"]  , 0);
                string M_THEM_CK_HDDT = JalroTra.StartupBase.SysObj.GetOption("M_THEM_CK_HDDT").ToString().Trim();

                // Adds one discount line from the header totals when M_THEM_CK_HDDT is "1", or
                // when it is "2" on single-tax invoices. With "2" on multi-tax invoices it adds
                // one line per tax group, summed from the lines' own ck. Any other option value
                // adds nothing.
                if (M_THEM_CK_HDDT == "1" || (StartUp.M_MUTI_TAX_HDDT != "1" && M_THEM_CK_HDDT == "2"))
                {
                    // Only a positive header discount in either currency produces a line; zero or
                    // negative totals add nothing.
                    if (t_ck > 0 || t_ck_nt > 0)
                    {
                        // The active layout row's lan cell picks the description: "anh" in any
                        // letter case gives "Discount", and any other value gives the default
                        // text. Without an active data record dien_giaii stays unset.
                        Infragistics.Windows.DataPresenter.DataRecord record = GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;

                        DataRow row = dsSource.Tables[1].NewRow();
                        row["stt_rec"] = dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        row["stt_rec0"] = -1;
                        row["ten_vt"] = "Chiết khấu";
                        if (record != null)
                        {
                            row["dien_giaii"] = record.Cells["lan"].Value.ToString().Trim().ToLower().Equals("anh") ? "Discount" : "Chiết khấu";
                        }
                        row["tien_nt2"] = dsSource.Tables[0].DefaultView[0]["t_ck_nt"];
                        row["tien2"] = dsSource.Tables[0].DefaultView[0]["t_ck"];

                        // Only the "2" mode taxes the discount, at the header rate. Example: t_ck
                        // 200000 at thue_suat 10 gives thue 20000, rounded with
                        // StartUpTrans.M_ROUND; the foreign-currency amount uses M_ROUND_NT.
                        if (StartUp.M_MUTI_TAX_HDDT != "1" && M_THEM_CK_HDDT == "2")
                        {
                            decimal thue_suat = ParseDecimal(dsSource.Tables[0].DefaultView[0]["thue_suat"], 0);
                            row["ma_thue_i"] = dsSource.Tables[0].DefaultView[0]["ma_thue"].ToString().Trim();
                            row["thue_suati"] = thue_suat;
                            row["thue"] = LorlaNor.SysFunc.Round((t_ck *  thue_suat / 100), StartUpTrans.M_ROUND);
                            row["thue_nt"] = LorlaNor.SysFunc.Round((t_ck_nt *  thue_suat / 100), StartUpTrans.M_ROUND_NT);
                        }
                        dsSource.Tables[1].Rows.Add(row);
                    }
                }
                else if (StartUp.M_MUTI_TAX_HDDT == "1" && M_THEM_CK_HDDT == "2")
                {
                    // Six groups split the current voucher's lines by rate and code: rate 0
                    // without "KT" or "TH", rates 5, 8 and 10, rate 0 with "KT", and rate 0 with
                    // "TH". A line with any other rate, such as 7, belongs to no group and adds no
                    // discount row. Select() reads every row of the table, so the stt_rec test,
                    // not the view, limits the groups to this voucher.
                    var tblCT005 = from DataRow r in dsSource.Tables[1].Select()
                                   where JalroTra.Sys.Data.ToDec(r["thue_suati"]) == 0 && r["ma_thue_i"].ToString().Trim() != "KT" && r["ma_thue_i"].ToString().Trim() != "TH" && r["stt_rec"].ToString().Trim() == stt_rec
                                   select r;
                    var tblCT05 = from DataRow r in dsSource.Tables[1].Select()
                                  where JalroTra.Sys.Data.ToDec(r["thue_suati"]) == 5 && r["stt_rec"].ToString().Trim() == stt_rec
                                  select r;
                    var tblCT08 = from DataRow r in dsSource.Tables[1].Select()
                                  where JalroTra.Sys.Data.ToDec(r["thue_suati"]) == 8 && r["stt_rec"].ToString().Trim() == stt_rec
                                  select r;
                    var tblCT10 = from DataRow r in dsSource.Tables[1].Select()
                                  where JalroTra.Sys.Data.ToDec(r["thue_suati"]) == 10 && r["stt_rec"].ToString().Trim() == stt_rec
                                  select r;
                    var tblCTKHAC = from DataRow r in dsSource.Tables[1].Select()
                                    where JalroTra.Sys.Data.ToDec(r["thue_suati"]) == 0 && r["ma_thue_i"].ToString().Trim() == "KT" && r["stt_rec"].ToString().Trim() == stt_rec
                                    select r;
                    var tblCTPHI = from DataRow r in dsSource.Tables[1].Select()
                                   where JalroTra.Sys.Data.ToDec(r["thue_suati"]) == 0 && r["ma_thue_i"].ToString().Trim() == "TH" && r["stt_rec"].ToString().Trim() == stt_rec
                                   select r;
                    // Count only decides whether the group exists. The amounts come from Compute,
                    // which sums ck and ck_nt under the same conditions written as a filter
                    // expression. A sum over DBNull values only returns DBNull, which ParseDecimal
                    // turns into 0.
                    if (tblCT005.Count() > 0)
                    {
                        decimal t_ck005 = ParseDecimal(dsSource.Tables[1].Compute("Sum(ck)", "thue_suati = 0 and ma_thue_i <> 'KT' and ma_thue_i <> 'TH' and stt_rec = '" + stt_rec + "'"), 0);
                        decimal t_ck_nt005 = ParseDecimal(dsSource.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 0 and ma_thue_i <> 'KT' and ma_thue_i <> 'TH' and stt_rec = '" + stt_rec + "'"), 0);
                        // A group whose discounts total 0 in both currencies gets no row.
                        if (t_ck005 != 0 || t_ck_nt005 != 0)
                        {

                            DataRow row = dsSource.Tables["TableCT"].NewRow();
                            row["stt_rec"] = stt_rec;
                            row["stt_rec0"] = -1;
                            // With M_TEN_CK "1", a non-blank gc_thue from the header replaces the
                            // default name of every discount row.
                            if (M_TEN_CK == "1" && dsSource.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim()!="")
                                row["ten_vt"] = dsSource.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                            else
                                row["ten_vt"] = "(Chiết khấu)";

                            row["tien2"] = t_ck005;
                            row["tien_nt2"] = t_ck_nt005;
                            // The rate-0 group's row is coded "00" and carries no tax, whatever
                            // codes its lines had.
                            row["thue_suati"] = 0;
                            row["ma_thue_i"] = "00";
                            row["thue"] = 0;
                            row["thue_nt"] = 0;
                            dsSource.Tables["TableCT"].Rows.Add(row);
                        }
                    }
                    if (tblCT05.Count() > 0)
                    {
                        // Example: two 5% lines with ck 40000 and 60000 give t_ck05 100000 and
                        // thue 5000.
                        decimal t_ck05 = ParseDecimal(dsSource.Tables[1].Compute("Sum(ck)", "thue_suati = 5 and stt_rec = '" + stt_rec + "'"), 0);
                        decimal t_ck_nt05 = ParseDecimal(dsSource.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 5 and stt_rec = '" + stt_rec + "'"), 0);
                        if (t_ck05 != 0 || t_ck_nt05 != 0)
                        {
                            
                            DataRow row = dsSource.Tables["TableCT"].NewRow();
                            row["stt_rec"] = stt_rec;
                            row["stt_rec0"] = -1;
                            if (M_TEN_CK == "1" && dsSource.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() != "")
                                row["ten_vt"] = dsSource.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                            else
                                row["ten_vt"] = "(Chiết khấu)";

                            row["tien2"] = t_ck05;
                            row["tien_nt2"] = t_ck_nt05;
                            row["thue_suati"] = 5;
                            row["ma_thue_i"] = "05";
                            // The tax on each grouped discount is the group's sum times its rate,
                            // rounded per currency.
                            row["thue"] = LorlaNor.SysFunc.Round(t_ck05 * 5 / 100, StartUpTrans.M_ROUND);
                            row["thue_nt"] =LorlaNor.SysFunc.Round( t_ck_nt05 * 5 / 100, StartUpTrans.M_ROUND_NT);
                            dsSource.Tables["TableCT"].Rows.Add(row);
                        }
                    }
                    if (tblCT08.Count() > 0)
                    {
                        decimal t_ck08 = ParseDecimal(dsSource.Tables[1].Compute("Sum(ck)", "thue_suati = 8 and stt_rec = '" + stt_rec + "'"), 0);
                        decimal t_ck_nt08 = ParseDecimal(dsSource.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 8 and stt_rec = '" + stt_rec + "'"), 0);
                        if (t_ck08 != 0 || t_ck_nt08 != 0)
                        {
                            
                            DataRow row = dsSource.Tables["TableCT"].NewRow();
                            row["stt_rec"] = stt_rec;
                            row["stt_rec0"] = -1;
                            if (M_TEN_CK == "1" && dsSource.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() !="")
                                row["ten_vt"] = dsSource.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                            else
                                row["ten_vt"] = "(Chiết khấu)";
                            
                            row["tien2"] = t_ck08;
                            row["tien_nt2"] = t_ck_nt08;
                            row["thue_suati"] = 8;
                            row["ma_thue_i"] = "08";
                            row["thue"] = LorlaNor.SysFunc.Round(t_ck08 * 8 / 100, StartUpTrans.M_ROUND);
                            row["thue_nt"] = LorlaNor.SysFunc.Round(t_ck_nt08 * 8 / 100, StartUpTrans.M_ROUND_NT);
                            dsSource.Tables["TableCT"].Rows.Add(row);
                        }
                    }
                    if (tblCT10.Count() > 0)
                    {
                        decimal t_ck05 = ParseDecimal(dsSource.Tables[1].Compute("Sum(ck)", "thue_suati = 10 and stt_rec = '" + stt_rec + "'"), 0);
                        decimal t_ck_nt05 = ParseDecimal(dsSource.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 10 and stt_rec = '" + stt_rec + "'"), 0);
                        if (t_ck05 != 0 || t_ck_nt05 != 0)
                        {
                            
                            DataRow row = dsSource.Tables["TableCT"].NewRow();
                            row["stt_rec"] = stt_rec;
                            row["stt_rec0"] = -1;
                            if (M_TEN_CK == "1" && dsSource.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() != "")
                                row["ten_vt"] = dsSource.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                            else
                                row["ten_vt"] = "(Chiết khấu)";
                          
                            row["tien2"] = t_ck05;
                            row["tien_nt2"] = t_ck_nt05;
                            row["thue_suati"] = 10;
                            row["ma_thue_i"] = "10";
                            row["thue"] = LorlaNor.SysFunc.Round(t_ck05 * 10 / 100, StartUpTrans.M_ROUND);
                            row["thue_nt"] = LorlaNor.SysFunc.Round(t_ck_nt05 * 10 / 100, StartUpTrans.M_ROUND_NT);
                            dsSource.Tables["TableCT"].Rows.Add(row);
                        }
                    }
                    // The "KT" and "TH" groups keep their own code and carry zero tax.
                    if (tblCTKHAC.Count() > 0)
                    {
                        decimal t_ck08 = ParseDecimal(dsSource.Tables[1].Compute("Sum(ck)", "thue_suati = 0 and ma_thue_i = 'KT' and stt_rec = '" + stt_rec + "'"), 0);
                        decimal t_ck_nt08 = ParseDecimal(dsSource.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 0 and ma_thue_i = 'KT' and stt_rec = '" + stt_rec + "'"), 0);
                        if (t_ck08 != 0 || t_ck_nt08 != 0)
                        {

                            DataRow row = dsSource.Tables["TableCT"].NewRow();
                            row["stt_rec"] = stt_rec;
                            row["stt_rec0"] = -1;
                            if (M_TEN_CK == "1" && dsSource.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim()!="")
                                row["ten_vt"] = dsSource.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                            else
                                row["ten_vt"] = "(Chiết khấu)";

                            row["tien2"] = t_ck08;
                            row["tien_nt2"] = t_ck_nt08;
                            row["thue_suati"] = 0;
                            row["ma_thue_i"] = "KT";
                            row["thue"] = 0;
                            row["thue_nt"] = 0;
                            dsSource.Tables["TableCT"].Rows.Add(row);
                        }
                    }
                    if (tblCTPHI.Count() > 0)
                    {
                        decimal t_ck08 = ParseDecimal(dsSource.Tables[1].Compute("Sum(ck)", "thue_suati = 0 and ma_thue_i = 'TH' and stt_rec = '" + stt_rec + "'"), 0);
                        decimal t_ck_nt08 = ParseDecimal(dsSource.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 0 and ma_thue_i = 'TH' and stt_rec = '" + stt_rec + "'"), 0);
                        if (t_ck08 != 0 || t_ck_nt08 != 0)
                        {

                            DataRow row = dsSource.Tables["TableCT"].NewRow();
                            row["stt_rec"] = stt_rec;
                            row["stt_rec0"] = -1;
                            if (M_TEN_CK == "1" && dsSource.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() != "")
                                row["ten_vt"] = dsSource.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                            else
                                row["ten_vt"] = "(Chiết khấu)";

                            row["tien2"] = t_ck08;
                            row["tien_nt2"] = t_ck_nt08;
                            row["thue_suati"] = 0;
                            row["ma_thue_i"] = "TH";
                            row["thue"] = 0;
                            row["thue_nt"] = 0;
                            dsSource.Tables["TableCT"].Rows.Add(row);
                        }
                    }
                }

            }
            // AcceptChanges turns the added rows into ordinary unchanged rows before SortData
            // renumbers TableCT and GridSearch.InsertSubRow is called with the voucher code.
            dsSource.Tables[1].AcceptChanges();
            SortData(dsSource,false);
            GridSearch.InsertSubRow(StartUpTrans.Ma_ct, 1);
        }
        /// <summary>
        /// Reads option M_TEN_CK once and caches it. An empty value is replaced by "1", so after
        /// the first read the cache is never empty and the option is not read again by this form.
        /// </summary>
        private string M_TEN_CK
        {
            get
            {
            
                if (!string.IsNullOrEmpty(_ten_ck))
                    return _ten_ck;
                _ten_ck = JalroTra.Sys.Option["M_TEN_CK"].ToString();
                if (string.IsNullOrEmpty(_ten_ck))
                    _ten_ck = "1";
                return _ten_ck;
            }
        }

        /// <summary>
        /// Converts any cell value through its trimmed text. DBNull becomes "" and so 0, and
        /// parsing follows the current culture's number format. TryParse leaves 0 on failure, which
        /// matches the 0 every caller here passes as the default.
        /// </summary>
        private static decimal ParseDecimal(object value, decimal defaultvalue)
        {
            decimal result = defaultvalue;
            decimal.TryParse(value.ToString().Trim(), out result);
            return result;
        }


        /// <summary>
        /// Runs the steps of InsertSubRow on a set passed in; ExportPDT_LT uses it for one voucher
        /// at a time. In the single-line mode without tax it writes code "00", rate 0 and zero tax
        /// explicitly. It binds GridSearch.DSource to the set before SortData and InsertSubRow, and
        /// returns the same instance it was given.
        /// </summary>
        private DataSet InsertSubRow2(DataSet dsInput)
        {

            dsInput.Tables[0].DefaultView[0]["t_tien_sau_ck_nt"] = dsInput.Tables[0].DefaultView[0]["t_tien_nt2"];
            dsInput.Tables[0].DefaultView[0]["t_tien_sau_ck"] = dsInput.Tables[0].DefaultView[0]["t_tien2"];
            dsInput.Tables[0].DefaultView[0]["so_seri"] = dsInput.Tables[0].DefaultView[0]["so_seri"];

            string stt_rec = dsInput.Tables["TablePH"].DefaultView[0]["stt_rec"].ToString();
            foreach (DataRowView row in dsInput.Tables[1].DefaultView)
            {
                if (dsInput.Tables[0].DefaultView[0]["ma_gd"].ToString().IndexOfAny(new char[] { '2', '5' }) >= 0)
                    row["tien"] = row["tien_tt"];
            }


            // As in InsertSubRow, a visible row with stt_rec0 -1 blocks new discount rows;
            // SortData below then renumbers stt_rec0.
            if (dsInput.Tables[1].DefaultView.Cast<System.Data.DataRowView>().All(x => x["stt_rec0"].ToString() != "-1"))
            {
                decimal t_ck = ParseDecimal(dsInput.Tables[0].DefaultView[0]["t_ck"] is DBNull ? 0 : dsInput.Tables[0].DefaultView[0]["t_ck"], 0);
                decimal t_ck_nt = ParseDecimal(dsInput.Tables[0].DefaultView[0]["t_ck_nt"] is DBNull ? 0 : dsInput.Tables[0].DefaultView[0]["t_ck_nt"], 0);
                string M_THEM_CK_HDDT = JalroTra.StartupBase.SysObj.GetOption("M_THEM_CK_HDDT").ToString().Trim();
                if (M_THEM_CK_HDDT == "1" || (StartUp.M_MUTI_TAX_HDDT != "1" && M_THEM_CK_HDDT == "2"))
                {
                    if (t_ck > 0 || t_ck_nt > 0)
                    {
                        Infragistics.Windows.DataPresenter.DataRecord record = GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;

                        DataRow row = dsInput.Tables[1].NewRow();
                        row["stt_rec"] = dsInput.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        row["stt_rec0"] = -1;
                        row["ten_vt"] = "Chiết khấu";
                        if (record != null)
                        {
                            row["dien_giaii"] = record.Cells["lan"].Value.ToString().Trim().ToLower().Equals("anh") ? "Discount" : "Chiết khấu";
                        }
                        row["tien_nt2"] = dsInput.Tables[0].DefaultView[0]["t_ck_nt"];
                        row["tien2"] = dsInput.Tables[0].DefaultView[0]["t_ck"];

                        if (StartUp.M_MUTI_TAX_HDDT != "1" && M_THEM_CK_HDDT == "2")
                        {
                            decimal thue_suat = ParseDecimal(dsInput.Tables[0].DefaultView[0]["thue_suat"], 0);
                            row["ma_thue_i"] = dsInput.Tables[0].DefaultView[0]["ma_thue"].ToString().Trim();
                            row["thue_suati"] = thue_suat;
                            row["thue"] = LorlaNor.SysFunc.Round((t_ck * thue_suat / 100), StartUpTrans.M_ROUND);
                            row["thue_nt"] = LorlaNor.SysFunc.Round((t_ck_nt * thue_suat / 100), StartUpTrans.M_ROUND_NT);
                        }
                        else
                        {
                            // Without the "2" option the discount line is printed untaxed.
                            row["ma_thue_i"] = "00";
                            row["thue_suati"] = 0;
                            row["thue"] = LorlaNor.SysFunc.Round(0d, StartUpTrans.M_ROUND);
                            row["thue_nt"] = LorlaNor.SysFunc.Round(0d, StartUpTrans.M_ROUND_NT);
                        }
                        dsInput.Tables[1].Rows.Add(row);
                    }
                }
                else if (StartUp.M_MUTI_TAX_HDDT == "1" && M_THEM_CK_HDDT == "2")
                {
                    // The same six rate groups as InsertSubRow, taken from the detail rows of
                    // dsInput that belong to this voucher.
                    var tblCT005 = from DataRow r in dsInput.Tables[1].Select()
                                   where JalroTra.Sys.Data.ToDec(r["thue_suati"]) == 0 && r["ma_thue_i"].ToString().Trim() != "KT" && r["ma_thue_i"].ToString().Trim() != "TH" && r["stt_rec"].ToString().Trim() == stt_rec
                                   select r;
                    var tblCT05 = from DataRow r in dsInput.Tables[1].Select()
                                  where JalroTra.Sys.Data.ToDec(r["thue_suati"]) == 5 && r["stt_rec"].ToString().Trim() == stt_rec
                                  select r;
                    var tblCT08 = from DataRow r in dsInput.Tables[1].Select()
                                  where JalroTra.Sys.Data.ToDec(r["thue_suati"]) == 8 && r["stt_rec"].ToString().Trim() == stt_rec
                                  select r;
                    var tblCT10 = from DataRow r in dsInput.Tables[1].Select()
                                  where JalroTra.Sys.Data.ToDec(r["thue_suati"]) == 10 && r["stt_rec"].ToString().Trim() == stt_rec
                                  select r;
                    var tblCTKHAC = from DataRow r in dsInput.Tables[1].Select()
                                    where JalroTra.Sys.Data.ToDec(r["thue_suati"]) == 0 && r["ma_thue_i"].ToString().Trim() == "KT" && r["stt_rec"].ToString().Trim() == stt_rec
                                    select r;
                    var tblCTPHI = from DataRow r in dsInput.Tables[1].Select()
                                   where JalroTra.Sys.Data.ToDec(r["thue_suati"]) == 0 && r["ma_thue_i"].ToString().Trim() == "TH" && r["stt_rec"].ToString().Trim() == stt_rec
                                   select r;
                    if (tblCT005.Count() > 0)
                    {
                        decimal t_ck005 = ParseDecimal(dsInput.Tables[1].Compute("Sum(ck)", "thue_suati = 0 and ma_thue_i <> 'KT' and ma_thue_i <> 'TH' and stt_rec = '" + stt_rec + "'"), 0);
                        decimal t_ck_nt005 = ParseDecimal(dsInput.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 0 and ma_thue_i <> 'KT' and ma_thue_i <> 'TH' and stt_rec = '" + stt_rec + "'"), 0);
                        if (t_ck005 != 0 || t_ck_nt005 != 0)
                        {

                            DataRow row = dsInput.Tables["TableCT"].NewRow();
                            row["stt_rec"] = stt_rec;
                            row["stt_rec0"] = -1;
                            if (M_TEN_CK == "1" && dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() !="")
                                row["ten_vt"] = dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() ;
                            else
                                row["ten_vt"] = "(Chiết khấu)";

                            row["tien2"] = t_ck005;
                            row["tien_nt2"] = t_ck_nt005;
                            row["thue_suati"] = 0;
                            row["ma_thue_i"] = "00";
                            row["thue"] = 0;
                            row["thue_nt"] = 0;
                            dsInput.Tables["TableCT"].Rows.Add(row);
                        }
                    }
                    if (tblCT05.Count() > 0)
                    {
                        decimal t_ck05 = ParseDecimal(dsInput.Tables[1].Compute("Sum(ck)", "thue_suati = 5 and stt_rec = '" + stt_rec + "'"), 0);
                        decimal t_ck_nt05 = ParseDecimal(dsInput.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 5 and stt_rec = '" + stt_rec + "'"), 0);
                        if (t_ck05 != 0 || t_ck_nt05 != 0)
                        {

                            DataRow row = dsInput.Tables["TableCT"].NewRow();
                            row["stt_rec"] = stt_rec;
                            row["stt_rec0"] = -1;
                            if (M_TEN_CK == "1" && dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() != "")
                                row["ten_vt"] = dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                            else
                                row["ten_vt"] = "(Chiết khấu)";

                            row["tien2"] = t_ck05;
                            row["tien_nt2"] = t_ck_nt05;
                            row["thue_suati"] = 5;
                            row["ma_thue_i"] = "05";
                            row["thue"] = LorlaNor.SysFunc.Round(t_ck05 * 5 / 100, StartUpTrans.M_ROUND);
                            row["thue_nt"] = LorlaNor.SysFunc.Round(t_ck_nt05 * 5 / 100, StartUpTrans.M_ROUND_NT);
                            dsInput.Tables["TableCT"].Rows.Add(row);
                        }
                    }
                    if (tblCT08.Count() > 0)
                    {
                        decimal t_ck08 = ParseDecimal(dsInput.Tables[1].Compute("Sum(ck)", "thue_suati = 8 and stt_rec = '" + stt_rec + "'"), 0);
                        decimal t_ck_nt08 = ParseDecimal(dsInput.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 8 and stt_rec = '" + stt_rec + "'"), 0);
                        if (t_ck08 != 0 || t_ck_nt08 != 0)
                        {

                            DataRow row = dsInput.Tables["TableCT"].NewRow();
                            row["stt_rec"] = stt_rec;
                            row["stt_rec0"] = -1;
                            if (M_TEN_CK == "1" && dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() != "")
                                row["ten_vt"] = dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                            else
                                row["ten_vt"] = "(Chiết khấu)";

                            row["tien2"] = t_ck08;
                            row["tien_nt2"] = t_ck_nt08;
                            row["thue_suati"] = 8;
                            row["ma_thue_i"] = "08";
                            row["thue"] = LorlaNor.SysFunc.Round(t_ck08 * 8 / 100, StartUpTrans.M_ROUND);
                            row["thue_nt"] = LorlaNor.SysFunc.Round(t_ck_nt08 * 8 / 100, StartUpTrans.M_ROUND_NT);
                            dsInput.Tables["TableCT"].Rows.Add(row);
                        }
                    }
                    if (tblCT10.Count() > 0)
                    {
                        decimal t_ck05 = ParseDecimal(dsInput.Tables[1].Compute("Sum(ck)", "thue_suati = 10 and stt_rec = '" + stt_rec + "'"), 0);
                        decimal t_ck_nt05 = ParseDecimal(dsInput.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 10 and stt_rec = '" + stt_rec + "'"), 0);
                        if (t_ck05 != 0 || t_ck_nt05 != 0)
                        {

                            DataRow row = dsInput.Tables["TableCT"].NewRow();
                            row["stt_rec"] = stt_rec;
                            row["stt_rec0"] = -1;
                            if (M_TEN_CK == "1" && dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() != "")
                                row["ten_vt"] = dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                            else
                                row["ten_vt"] = "(Chiết khấu)";

                            row["tien2"] = t_ck05;
                            row["tien_nt2"] = t_ck_nt05;
                            row["thue_suati"] = 10;
                            row["ma_thue_i"] = "10";
                            row["thue"] = LorlaNor.SysFunc.Round(t_ck05 * 10 / 100, StartUpTrans.M_ROUND);
                            row["thue_nt"] = LorlaNor.SysFunc.Round(t_ck_nt05 * 10 / 100, StartUpTrans.M_ROUND_NT);
                            dsInput.Tables["TableCT"].Rows.Add(row);
                        }
                    }
                    if (tblCTKHAC.Count() > 0)
                    {
                        decimal t_ck08 = ParseDecimal(dsInput.Tables[1].Compute("Sum(ck)", "thue_suati = 0 and ma_thue_i = 'KT' and stt_rec = '" + stt_rec + "'"), 0);
                        decimal t_ck_nt08 = ParseDecimal(dsInput.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 0 and ma_thue_i = 'KT' and stt_rec = '" + stt_rec + "'"), 0);
                        if (t_ck08 != 0 || t_ck_nt08 != 0)
                        {

                            DataRow row = dsInput.Tables["TableCT"].NewRow();
                            row["stt_rec"] = stt_rec;
                            row["stt_rec0"] = -1;
                            if (M_TEN_CK == "1" && dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() != "")
                                row["ten_vt"] = dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                            else
                                row["ten_vt"] = "(Chiết khấu)";

                            row["tien2"] = t_ck08;
                            row["tien_nt2"] = t_ck_nt08;
                            row["thue_suati"] = 0;
                            row["ma_thue_i"] = "KT";
                            row["thue"] = 0;
                            row["thue_nt"] = 0;
                            dsInput.Tables["TableCT"].Rows.Add(row);
                        }
                    }
                    if (tblCTPHI.Count() > 0)
                    {
                        decimal t_ck08 = ParseDecimal(dsInput.Tables[1].Compute("Sum(ck)", "thue_suati = 0 and ma_thue_i = 'TH' and stt_rec = '" + stt_rec + "'"), 0);
                        decimal t_ck_nt08 = ParseDecimal(dsInput.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 0 and ma_thue_i = 'TH' and stt_rec = '" + stt_rec + "'"), 0);
                        if (t_ck08 != 0 || t_ck_nt08 != 0)
                        {

                            DataRow row = dsInput.Tables["TableCT"].NewRow();
                            row["stt_rec"] = stt_rec;
                            row["stt_rec0"] = -1;
                            if (M_TEN_CK == "1" && dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() != "")
                                row["ten_vt"] = dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                            else
                                row["ten_vt"] = "(Chiết khấu)";

                            row["tien2"] = t_ck08;
                            row["tien_nt2"] = t_ck_nt08;
                            row["thue_suati"] = 0;
                            row["ma_thue_i"] = "TH";
                            row["thue"] = 0;
                            row["thue_nt"] = 0;
                            dsInput.Tables["TableCT"].Rows.Add(row);
                        }
                    }
                }

            }
            dsInput.Tables[1].AcceptChanges();
            // The grid is pointed at dsInput before renumbering, so GridSearch.InsertSubRow works
            // on this set rather than on dsSource.
            GridSearch.DSource = dsInput;
            SortData(dsInput,false);
            GridSearch.InsertSubRow(StartUpTrans.Ma_ct, 1);
            return dsInput;

        }

        /// <summary>
        /// Discards every edit made by a print or preview pass, such as sign flips, discount rows,
        /// ban_sao and so_lien, by copying dsTmp again. The view filters are set again because
        /// copies do not keep them. UpdateTenTD runs again because its names were filled in after
        /// dsTmp was taken.
        /// </summary>
        private void ResetData()
        {
            dsSource = dsTmp.Copy();
            dsSource.Tables[0].DefaultView.RowFilter = " stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.RowFilter = " stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
            UpdateTenTD();
            GridSearch.DSource = dsSource;
        }

        /// <summary>
        /// Prepares the copy-count data the form binds to. The row from StartUpTrans.GetPhIn is
        /// created when missing, and its so02 is refreshed when there is exactly one row; with two
        /// or more rows nothing changes. The table becomes DataContext, and the print and preview
        /// paths hand it back through StartUpTrans.SetPhIn.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {

            System.Data.DataTable tbl = StartUpTrans.GetPhIn();

            string SO_LIEN_LT = JalroTra.Sys.Option["M_VIEW_LT"].ToString().Trim();
            // With M_VIEW_LT "0" the continuous-view button is hidden: its grid column shrinks to
            // zero width, the window narrows by the button width plus 12, and the button leaves
            // the tab order. The button's parent must be a Grid.
            if (SO_LIEN_LT.Equals("0"))
            {
                this.Width -= (this.BtnXemLT.Width + 12);

                Grid gd = this.BtnXemLT.Parent as Grid;
                int index = Grid.GetColumn(this.BtnXemLT);
                gd.ColumnDefinitions[index].Width = new GridLength(0);
                this.BtnXemLT.IsTabStop = false;
            }

            // A missing row is created with so01 0, an empty gc01 and so02 taken from the
            // voucher's so_lien_hd.
            if (tbl.Rows.Count == 0)
            {
                DataRow dr = tbl.NewRow();
                dr["ma_ct"] = StartUpTrans.Ma_ct; ;
                dr["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim(); ;
                dr["so01"] = 0;
                dr["so02"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"];
                dr["gc01"] = "";
                tbl.Rows.Add(dr);
            }
            if (tbl.Rows.Count == 1)
            {
                DataRow dr = tbl.Rows[0];

                // For nd51 not reached from dmqs, so02 takes the voucher's so_lien_hd as trimmed
                // text; otherwise it takes so_lien from DmctInfo, replacing any stored value.
                if (IsND51 && !StartUp.qsResult["from_dmqs"].ToString().Equals("1"))
                {
                    dr["so02"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"].ToString().Trim();
                }
                else
                {
                  
                    dr["so02"] = StartUpTrans.DmctInfo["so_lien"];
                }
            }
            this.DataContext = tbl;
            txtlien.Focus();
        }
        /// <summary>
        /// Runs whenever a layout row becomes active; group and other non-data records are ignored.
        /// For a "VcIn" layout the grid data is replaced by StartUp.GetPhieuht for the current
        /// voucher. Otherwise the layout row decides whether continuous view is enabled and how the
        /// copies box behaves.
        /// </summary>
        private void XGReport_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            if(GridSearch.XGReport.ActiveRecord==null || GridSearch.XGReport.ActiveRecord.RecordType!=RecordType.DataRecord)
                return ;
            if (IsPhieuht())
            {
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                GridSearch.DSource = StartUp.GetPhieuht(stt_rec);
            }
            else
            {
                DataRowView drv = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                // is_rptlt is parsed with ToInt, so a blank or non-numeric value disables the
                // button.
                BtnXemLT.IsEnabled = ToInt(drv["is_rptlt"],0) ==1;
                string nd51 = drv["nd51"].ToString();
                // nd51 layouts not reached from dmqs lock the copies box to the voucher's
                // so_lien_hd. Every other case makes the box editable and fills it with so_lien
                // from DmctInfo.
                if (nd51 == "1" && !StartUp.qsResult["from_dmqs"].ToString().Equals("1"))
                {
                     txtlien.IsReadOnly = true;
                    txtlien.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"].ToString().Trim();

                }
                else
                {
                    
                    txtlien.IsReadOnly = false;

                    txtlien.Text = StartUpTrans.DmctInfo["so_lien"].ToString().Trim();

                }
            }
        }
        /// <summary>
        /// Runs int.TryParse on the trimmed text; a failure gives 0, which is also the default
        /// every caller here passes.
        /// </summary>
        private int ToInt(object value, int defaultvalue)
        {
            int result = defaultvalue;
            int.TryParse(value.ToString().Trim(), out result);
            return result;
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Prints the current voucher. Continuous layouts (IsSelectedInlt) print the continuous set
        /// for this one voucher and close. "VcIn" layouts print the GetPhieuht data and stay open.
        /// Other layouts run the per-copy loop below, store the print count for nd51 layouts,
        /// restore dsSource and close. When the copies box has no value nothing is printed, but the
        /// form still closes.
        /// </summary>
        private void BtnIn_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null)
                return;

            string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            if (GridSearch.IsSelectedInlt)
            {
                LoadDsSourceInLT(stt_rec);
                GridSearch.V_In(1);
                this.Close();
            }
            else if (IsPhieuht())
            {
                GridSearch.DSource = StartUp.GetPhieuht(stt_rec);
                GridSearch.V_In(1);
            }
            else
            {
                DataRowView drvMP = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
              
                if (txtlien.Value != null)
                {
                    // A self-printed nd51 layout that was printed before needs a login through
                    // FrmLogin; a failed or cancelled login returns with the form still open.
                    if (drvMP["mau_tu_in"].ToString() == "1" && drvMP["nd51"].ToString() == "1")
                        if (!StartUpTrans.GetSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToString().Equals("0"))
                        {
                            FrmLogin frmlogin = new FrmLogin();
                            frmlogin.ShowDialog();

                            if (!frmlogin.IsLogined)
                                return;
                        }
                    // so_ct_goc takes the txtctu0 text here and again on every pass of the loop.
                    dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                    int iLienFrom = 1;
                    int iLienTo = 0;
                    int xmlien = 0;
                    // so_lien_cu is the number of copies already printed for this voucher and
                    // layout, iLienTo is the voucher's so_lien_hd, and xmlien is the number of
                    // verification copies from DmctInfo. Values that do not parse give 0.
                    int so_lien_cu = Convert.ToInt32(StartUpTrans.GetSo_lien((Infragistics.Windows.DataPresenter.DataRecord)this.GridSearch.XGReport.ActiveRecord, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()));
                    int.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString(), out iLienTo);
                    int.TryParse(StartUpTrans.DmctInfo["so_lien_xac_minh"].ToString(), out xmlien);
                    // The voucher is marked as a copy when more copies were printed before than it
                    // allows, and also when sl_in shows it was printed at least once.
                    if (so_lien_cu > iLienTo)
                        dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                    int soLanIn = Convert.ToInt16(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"]);
                    if (soLanIn >= 1)
                        dsSource.Tables["TablePH"].DefaultView[0]["ban_sao"] = "BẢN SAO";
                    // The number of print passes is the requested copies divided by the layout's
                    // so_lien, rounded up. Example: 3 copies on a layout with so_lien 2 gives
                    // ceil(1.5) = 2 passes. A so_lien of 0 makes the quotient infinite, and
                    // Convert.ToInt16 then throws.
                    int iLienReport = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((this.GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));

                    // For layouts other than nd51, every pass counts as within the allowed copies.
                    if (((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["nd51"].ToString() != "1")
                        iLienTo = iLienReport;
                    // Totals and line taxes are recomputed once before the loop, since every pass
                    // prints the same amounts.
                    UpdateInDataV2(dsSource);

                    bool hoadondientu = true;

                    // Each pass writes its own number into so_lien, so the layout can show which
                    // copy it is. Example with so_lien_cu 1, iLienTo 3 and no earlier print: pass
                    // 1 is marked "BẢN SAO", and passes 2 and 3 print blank. When so_lien_cu
                    // exceeds iLienTo, the mark set above stays on every pass.
                    while (iLienFrom <= iLienReport)
                    {
                        // so_lien_cu: so lien da in
                        if (so_lien_cu <= iLienTo)
                        {
                            if (iLienFrom > so_lien_cu && iLienFrom <= iLienTo && soLanIn < 1)
                                dsSource.Tables[0].DefaultView[0]["ban_sao"] = "";
                            else
                                dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                        }
                        dsSource.Tables[0].DefaultView[0]["so_lien"] = iLienFrom;
                        dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                        // hddt flips the sign of the amounts on a reduction adjustment, so each
                        // further call reverses the previous one. The flag limits this call and
                        // InsertSubRow to the first pass.
                        if (hoadondientu)
                        {
                            InsertSubRow();
                            hddt();
                            hoadondientu = false;
                        }
                        // The second argument is true only for a pass that is an original and
                        // falls within the first xmlien copies. With xmlien 2 and blank passes 2
                        // and 3, only pass 2 gets true.
                        GridSearch.V_In(1, xmlien >= iLienFrom && string.IsNullOrEmpty(dsSource.Tables[0].DefaultView[0]["ban_sao"].ToString()));
                        iLienFrom++;
                    }
                    // After a successful print on an nd51 layout, the count is stored with the
                    // layout id and the requested copies text. sl_in is then read back into
                    // DsTrans so later actions see it.
                    if (((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["nd51"].ToString() == "1" && GridSearch.PrintSuccess)
                    {
                        StartUpTrans.UpdateSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString(), ((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["id"].ToString(), txtlien.Text);
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"] = StartUpTrans.GetSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToString();
                    
                    }
                    // dsSource is restored before the copy-count row is saved.
                    ResetData();
                    StartUpTrans.SetPhIn(DataContext as DataTable);
                }
                this.Close();
            }
        }

        /// <summary>
        /// Prints every voucher in DsTrans in one run. It refuses when any header row from index 1
        /// on has tinh_trang_hddt other than "0", and it asks for confirmation when
        /// StartUpTrans.M_IN_HOI_CK is 1. Continuous layouts print the whole list once, and "VcIn"
        /// layouts print each voucher's GetPhieuht data. Other layouts run the per-voucher,
        /// per-copy loop and restore the DsTrans filters at the end.
        /// </summary>
        private void BtnInLT_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null)
                return;
            DataRowView drvMP = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            string nd51 = drvMP["nd51"].ToString();
            string mau_tu_in = drvMP["mau_tu_in"].ToString();
            //Kiem tra coi co Xuat hoa don dien tu khong
            bool isHoaDonDienTu = false;
            // Header rows are scanned from index 1, as in the print loops below; row 0 is not
            // checked.
            for (int i = 1; i < dsSource.Tables[0].Rows.Count; i++)
            {
                if (!dsSource.Tables[0].Rows[i]["tinh_trang_hddt"].ToString().Equals("0"))
                {
                    isHoaDonDienTu = true;
                    break;
                }
            }
            if (isHoaDonDienTu)
            {
                JalroTra.ExMessageBox.Show(396 , "Có chứng từ thuộc hóa đơn điện tử, không in liên tục được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                if (StartUpTrans.M_IN_HOI_CK == 1)
                {

                   
                    // The default button is No, so pressing Enter cancels the run.
                    if (JalroTra.ExMessageBox.Show(475, "Có chắc chắn in tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        return;
                    }
                }


                if (GridSearch.IsSelectedInlt)
                {
                    // The continuous set covers the vouchers StartUp.GetSttList takes from
                    // DsTrans; it is printed once and the form closes.
                    LoadDsSourceInLT(StartUp.GetSttList(StartUpTrans.DsTrans));
                    GridSearch.V_In(1);
                    this.Close();
                }
                else if (IsPhieuht())
                {

                    // Builds one GetPhieuht set and prints it for each header row from index 1;
                    // the form stays open afterwards.
                    for (int i = 1; i < dsSource.Tables[0].Rows.Count; i++)
                    {
                        GridSearch.DSource = StartUp.GetPhieuht(dsSource.Tables[0].Rows[i]["stt_rec"].ToString());
                        GridSearch.V_In(1);
                    }
                }

                else
                {
                    if (txtlien.Value != null)
                    {
                        // The login check reads sl_in of the voucher now in the DsTrans view, not
                        // of each voucher in the run.
                        if (nd51 == "1" && mau_tu_in == "1")
                        {
                            // password 
                            if (!StartUpTrans.GetSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToString().Equals("0"))
                            {
                                FrmLogin frmlogin = new FrmLogin();
                                frmlogin.ShowDialog();

                                if (!frmlogin.IsLogined)
                                    return;
                                dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                            }
                        }

                        // Holds FrmARCTHD7.iRow and is used only at the end, to point the DsTrans
                        // views back at that header row.
                        int so_lien_cu = FrmARCTHD7.iRow;
                        int iLienFrom = 1;
                        // Copies already printed per voucher, one entry per header row in order,
                        // so entry i-1 belongs to row i. The entry is added on the first pass
                        // before the status test, which keeps the indexes aligned even for
                        // vouchers that are skipped.
                        List<int> lstlc = new List<int>();
                        int xmlien = 0;
                        int.TryParse(StartUpTrans.DmctInfo["so_lien_xac_minh"].ToString(), out xmlien);
                        System.Data.DataTable dtForm = StartUpTrans.DsTrans.Tables[1];
                        // Uses the same pass count as single print, requested copies over the
                        // layout's so_lien rounded up, for every voucher.
                        int iLienReport = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((this.GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));
                        //Lay thong tin a chung tu trong ds
                        // Walks the DsTrans rows but reads the dsSource rows at the same index, so
                        // both tables must keep the same row count and order.
                        for (int i = 1; i < StartUpTrans.DsTrans.Tables[0].Rows.Count; i++)
                        {
                            iLienFrom = 1;
                            bool hoadondientu = true;
                            int sl_in = 0;
                            // On each pass the dsSource views are pointed at voucher i, so that
                            // DefaultView[0] and the visible lines belong to it.
                            while (!(iLienFrom > iLienReport))
                            {
                                string stt_recDs = dsSource.Tables[0].Rows[i]["stt_rec"].ToString();
                                dsSource.Tables[0].DefaultView.RowFilter = " stt_rec= '" + stt_recDs + "'";
                                dsSource.Tables[1].DefaultView.RowFilter = " stt_rec= '" + stt_recDs + "'";
                                dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
                                if (iLienFrom == 1)
                                {
                                    lstlc.Add(Convert.ToInt32(StartUpTrans.GetSo_lien((Infragistics.Windows.DataPresenter.DataRecord)this.GridSearch.XGReport.ActiveRecord , dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString())));
                                }
                                // Vouchers with status "3" are not printed; their passes only
                                // advance the counter.
                                if (dsSource.Tables[0].DefaultView[0]["status"].ToString() != "3")
                                {
                                    // so liên
                                    int so_lien_cu2 = lstlc[i - 1];
                                    int iLienTo = 0;
                                    int.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString(), out iLienTo);
                                    if (((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["nd51"].ToString() != "1")
                                        iLienTo = iLienReport;

                                    // sl_in is read on the first pass and kept for the later
                                    // passes of the same voucher.
                                    if (iLienFrom == 1)
                                        sl_in = Convert.ToInt16(StartUpTrans.DsTrans.Tables[0].Rows[i]["sl_in"]);
                                    if (sl_in >= 1)
                                        dsSource.Tables["TablePH"].DefaultView[0]["ban_sao"] = "BẢN SAO";
                                    //check so lien
                                    if (so_lien_cu2 > iLienTo)
                                        dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                                    else
                                    {
                                        // Follows the single-print rule: only passes after the
                                        // copies already printed, up to so_lien_hd, on a voucher
                                        // never printed before, go out without the mark.
                                        if (iLienFrom > so_lien_cu2 && iLienFrom <= iLienTo && sl_in == 0)
                                            dsSource.Tables[0].DefaultView[0]["ban_sao"] = "";
                                        else
                                            dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                                    }                                    
                                    dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                                    dsSource.Tables[0].DefaultView[0]["so_lien"] = iLienFrom;
                                    // Totals, discount rows and the e-invoice rewrite happen once
                                    // per voucher, on its first pass, since hddt changes signs in
                                    // place.
                                    if (hoadondientu)
                                    {
                                        UpdateInDataV2(dsSource);
                                        InsertSubRow();
                                        hddt();
                                        hoadondientu = false;
                                    }
                                    
                                    
                                    // Renumbers the visible lines for the layout. Rows with
                                    // stt_rec0 "999" get no number but still advance the counter,
                                    // so lines A, 999, B print as 1, blank, 3.
                                    int stt = 1;
                                    foreach (DataRowView row in dsSource.Tables[1].DefaultView)
                                    {
                                        if (row["stt_rec0"].ToString().Trim() == "999")
                                            row["stt"] = DBNull.Value;
                                        else
                                            row["stt"] = stt;
                                        stt++;
                                    }
                                    
                                    // Uses the same verification flag as single print: true for an
                                    // original pass within the first xmlien copies.
                                    GridSearch.V_In(Convert.ToInt16(1), xmlien >= iLienFrom && string.IsNullOrEmpty(dsSource.Tables[0].DefaultView[0]["ban_sao"].ToString()));

                                    // For self-printed layouts, and for mau_tu_in 2 layouts of nd51
                                    // e-invoice documents, the print count is stored after the
                                    // first successful pass of each document.
                                    if ((mau_tu_in == "1" || (mau_tu_in == "2" && nd51 == "1" && dsSource.Tables[0].Rows[i]["sd_hddt_yn"].ToString().Trim().Equals("1"))) && iLienFrom == 1 && GridSearch.PrintSuccess)
                                    {
                                        StartUpTrans.UpdateSl_in(dsSource.Tables[0].Rows[i]["stt_rec"].ToString(), ((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["id"].ToString(), txtlien.Text);
                                        StartUpTrans.DsTrans.Tables[0].Rows[i]["sl_in"] = StartUpTrans.GetSl_in(dsSource.Tables[0].Rows[i]["stt_rec"].ToString()).ToString();
                                    }
                                }
                                iLienFrom++;

                            }
                        }
                        // The copy-count row is saved and dsSource restored. The DsTrans views,
                        // including a third table when there is one, are then filtered back to the
                        // stt_rec of header row so_lien_cu.
                        StartUpTrans.SetPhIn(DataContext as DataTable);
                        ResetData();
                        StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = " stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[so_lien_cu]["stt_rec"].ToString() + "'";
                        StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = " stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[so_lien_cu]["stt_rec"].ToString() + "'";
                        if (StartUpTrans.DsTrans.Tables.Count > 2)
                            StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = " stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[so_lien_cu]["stt_rec"].ToString() + "'";

                    }
                    // The form closes after this branch even when the copies box was empty and
                    // nothing was printed.
                    this.Close();
                }
            }
        }

        /// <summary>
        /// MouseButtonEventArgs derives from RoutedEventArgs, so the double-click handler can pass
        /// its arguments straight to BtnXem_Click.
        /// </summary>
        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            BtnXem_Click(sender, e);
        }

        /// <summary>
        /// Previews the current voucher. Continuous and "VcIn" layouts preview their own data sets.
        /// Other layouts mark the copy when the voucher was printed before, then run
        /// UpdateInDataV2, InsertSubRow and hddt in that order. After the preview it restores
        /// dsSource with ResetData, saves the copy-count row and writes ht_tt back.
        /// </summary>
        private void BtnXem_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null)
                return;
            string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();

            if (GridSearch.IsSelectedInlt)
            {
                LoadDsSourceInLT(stt_rec);
                GridSearch.V_Xem();
            }
            else if (IsPhieuht())
            {
                GridSearch.DSource = StartUp.GetPhieuht(stt_rec);
                GridSearch.V_Xem();
            }
            else
            {
                // The count from StartUpTrans.GetSl_in is also copied into DsTrans so later
                // actions see it.
                string soLanIn = StartUpTrans.GetSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToString();
                if (!soLanIn.Equals("0"))
                {
                    dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"] = soLanIn;
                }
                // The txtctu0 text is parsed with int.Parse, so a non-numeric entry throws
                // FormatException here.
                if (!string.IsNullOrEmpty(txtctu0.Text))
                    dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = int.Parse(txtctu0.Text);
               
                UpdateInDataV2(dsSource);

                InsertSubRow();
             
                hddt();

                GridSearch.V_Xem();
                ResetData();

                StartUpTrans.SetPhIn(DataContext as DataTable);
                ht_tt();
            }
        }

        private void UpdateInData(DataSet ds)
        {
            DataRowView drvMP = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;

            if (!drvMP["is_hddt"].ToString().Equals("1"))
            {
                if (StartUp.M_SD_HDDT.Equals("1") && !dsSource.Tables["TablePH"].DefaultView[0]["sd_hddt_yn"].ToString().Trim().Equals("0"))
                {

                    DataRowView drv = ds.Tables[0].DefaultView[0];
                    decimal t_tien_nt = 0;
                    decimal t_tien = 0;
                    if (JalroTra.StartupBase.SysObj.GetOption("M_IN_TIEN_HANG").ToString().Trim().Equals("1"))
                    {
                        t_tien_nt = ParseDecimal(drv["t_tien_sau_ck_nt"], 0);
                        t_tien = ParseDecimal(drv["t_tien_sau_ck"], 0);
                    }
                    else
                    {
                        t_tien_nt = SumFunction(ds.Tables[1], "tien_nt2", drv["stt_rec"].ToString().Trim());
                        t_tien = SumFunction(ds.Tables[1], "tien2", drv["stt_rec"].ToString().Trim());
                    }
                    drv["t_tien_nt2"] = t_tien_nt;
                    drv["t_tien2"] = t_tien;
                    if (StartUp.M_MUTI_TAX_HDDT == "1")
                    {
                        decimal thue_suat = ParseDecimal(drv["thue_suat"], 0);
                        string ma_thue = drv["ma_thue"].ToString().Trim();
                        int cntrow = ds.Tables[1].DefaultView.Count;
                        for (int i = 0; i < cntrow; i++)
                        {
                            DataRowView cit = ds.Tables[1].DefaultView[i];
                            cit["thue_suati"] = thue_suat;
                            cit["ma_thue_i"] = ma_thue;
                            cit["thue"] = LorlaNor.SysFunc.Round(((ParseDecimal(cit["tien2"], 0) - ParseDecimal(cit["ck"], 0)) * thue_suat / 100), StartUpTrans.M_ROUND);
                            cit["thue_nt"] = LorlaNor.SysFunc.Round(((ParseDecimal(cit["tien_nt2"], 0) - ParseDecimal(cit["ck_nt"], 0)) * thue_suat / 100), StartUpTrans.M_ROUND_NT);
                        }

                        decimal t_thue = ParseDecimal(drv["t_thue"], 0), t_thue_nt = ParseDecimal(drv["t_thue_nt"], 0);
                        decimal t_thue_sau = 0, t_thue_sau_nt = 0;
                        for (int i = 0; i < cntrow; i++)
                        {
                            t_thue_sau += ParseDecimal(ds.Tables[1].DefaultView[i]["thue"], 0);
                            t_thue_sau_nt += ParseDecimal(ds.Tables[1].DefaultView[i]["thue_nt"], 0);
                        }
                        if (t_thue != t_thue_sau || t_thue_nt != t_thue_sau_nt)
                        {
                            ds.Tables[1].DefaultView[cntrow - 1]["thue"] = ParseDecimal(ds.Tables[1].DefaultView[cntrow - 1]["thue"], 0) + (t_thue - t_thue_sau);
                            ds.Tables[1].DefaultView[cntrow - 1]["thue_nt"] = ParseDecimal(ds.Tables[1].DefaultView[cntrow - 1]["thue_nt"], 0) + (t_thue_nt - t_thue_sau_nt);
                        }
                        CreateFormatMoney(ds);
                        GopDong90(ds);
                        FrmARCTHD7.CalTax3(ds.Tables[0], ds.Tables[1]);

                        if (JalroTra.StartupBase.SysObj.GetOption("M_THEM_CK_HDDT").ToString().Trim() == "2")
                        {
                            int sua_thue = ParseInt(drv["sua_thue"], 0);
                            for (int i = 0; i < ds.Tables[1].DefaultView.Count; i++)
                            {
                                decimal thue_suati = JalroTra.Sys.Data.ToDec(ds.Tables[1].DefaultView[i]["thue_suati"]);
                                decimal tien_nt21 = JalroTra.Sys.Data.ToDec(ds.Tables[1].DefaultView[i]["tien_nt2"]);
                                decimal tien21 = JalroTra.Sys.Data.ToDec(ds.Tables[1].DefaultView[i]["tien2"]);
                                decimal thue_nt1 = 0, thue1 = 0;
                                string ma_thue_i = ds.Tables[1].DefaultView[i]["ma_thue_i"].ToString().Trim();
                                if (ma_thue_i != "TH" && ma_thue_i != "KT")
                                {
                                    if (JalroTra.Sys.Data.ToDec(ds.Tables[1].DefaultView[i]["ck"]) != 0)
                                    {
                                        thue_nt1 = LorlaNor.SysFunc.Round(tien_nt21 * thue_suati / 100, StartUpTrans.M_ROUND_NT);
                                            
                                        thue1 = LorlaNor.SysFunc.Round(tien21 * thue_suati / 100, StartUpTrans.M_ROUND);
                                        if (drv["ma_nt"].ToString().Trim().Equals(JalroTra.Sys.Option.M_MA_NT0.Trim()))
                                            thue1 = thue_nt1;
                                    }
                                    else
                                    {
                                        thue_nt1 = JalroTra.Sys.Data.ToDec(ds.Tables[1].DefaultView[i]["thue_nt"]);
                                        thue1 = JalroTra.Sys.Data.ToDec(ds.Tables[1].DefaultView[i]["thue"]);
                                    }

                                }
                                ds.Tables[1].DefaultView[i]["thue_nt"] = thue_nt1;
                                ds.Tables[1].DefaultView[i]["thue"] = thue1;

                            }

                        }


                    }
                }
            }
        }

        /// <summary>
        /// Recomputes totals and tax on a flattened continuous table, where each row carries both
        /// header fields (stt_rec, sd_hddt_yn, totals, thue_suat) and line fields (tien2, ck,
        /// thue). Rows of one voucher must be consecutive: a change of stt_rec closes the previous
        /// voucher's tax correction and starts new sums. Rows with sd_hddt_yn "0" are skipped
        /// entirely.
        /// </summary>
        private void UpdateInDataLT(DataSet ds ,string table_name)
        {
            DataRowView drvMP = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;

            if (!drvMP["is_hddt"].ToString().Equals("1"))
            {
                if (StartUp.M_SD_HDDT.Equals("1"))
                {
                    // "@@" stands for no voucher yet, so the first e-invoice row always starts a
                    // new voucher.
                    string stt_rec0 = "@@";
                    decimal t_tien_nt = 0;
                    decimal t_tien = 0;
                    decimal t_thue =0;
                    decimal t_thue_nt =0;
                    decimal t_thue_sau = 0;
                    decimal t_thue_sau_nt=0;
                    bool sua=false;
                    DataRow row =null;
                 
                    for (int i = 0; i < ds.Tables[table_name].Rows.Count; i++)
                    {
                        var drv =ds.Tables[table_name].Rows[i];
                        if (!drv["sd_hddt_yn"].ToString().Trim().Equals("0"))
                        {
                            string stt_rec = drv["stt_rec"].ToString().Trim();
                            // The totals are computed once, on the first row of a voucher, and
                            // reused for its following rows. With M_IN_TIEN_HANG "1" they come
                            // from the row's after-discount totals; otherwise they are sums of
                            // tien_nt2 and tien2 over ds.Tables[1] for this stt_rec.
                            if (stt_rec0 != stt_rec)
                            {
                               
                                if (JalroTra.StartupBase.SysObj.GetOption("M_IN_TIEN_HANG").ToString().Trim().Equals("1"))
                                {
                                    t_tien_nt = ParseDecimal(drv["t_tien_sau_ck_nt"], 0);
                                    t_tien = ParseDecimal(drv["t_tien_sau_ck"], 0);
                                }
                                else
                                {
                                    t_tien_nt = SumFunction(ds.Tables[1], "tien_nt2", stt_rec);
                                    t_tien = SumFunction(ds.Tables[1], "tien2", stt_rec);
                                }
                               
                                // Before the new voucher starts, the gap between the previous
                                // voucher's header tax and the sum of its line taxes is added to
                                // its correction row. Example: t_thue 1000 and three lines
                                // computed at 333 each give t_thue_sau 999, so the correction row
                                // gets 334.
                                if (sua)
                                {
                                    if (t_thue != t_thue_sau || t_thue_nt != t_thue_sau_nt)
                                    {
                                        // row is the last row of the previous voucher after its
                                        // first one; for a one-row voucher it is null, and the
                                        // first row with that stt_rec is looked up instead.
                                        row = row == null ? ds.Tables[table_name].Select("stt_rec = '" + stt_rec0 + "'")[0] : row;
                                        row["thue"] = ParseDecimal(row["thue"], 0) + (t_thue - t_thue_sau);
                                        row["thue_nt"] = ParseDecimal(row["thue_nt"], 0) + (t_thue_nt - t_thue_sau_nt);
                                      
                                    }
                                }
                                sua = false;
                                t_thue_sau =( t_thue_sau_nt = 0);
                                row = null;

                                stt_rec0 = stt_rec;
                            }
                            else
                            {
                                // Every row after the first of a voucher becomes the candidate
                                // correction row, so the last one seen is used.
                                row = drv;
                            }
                            drv["t_tien_nt2"] = t_tien_nt;
                            drv["t_tien2"] = t_tien;
                            if (StartUp.M_MUTI_TAX_HDDT == "1")
                            {
                                // In multi-tax mode each row gets the header rate and tax code,
                                // and its tax is (tien2 - ck) × rate / 100, rounded per currency.
                                // Example: tien2 1000000, ck 100000 and rate 10 give thue 90000.
                                decimal thue_suat = ParseDecimal(drv["thue_suat"], 0);
                                drv["thue_suati"] = thue_suat;
                                drv["ma_thue_i"] = drv["ma_thue"].ToString().Trim();
                                    drv["thue"] = LorlaNor.SysFunc.Round(((ParseDecimal(drv["tien2"], 0) - ParseDecimal(drv["ck"], 0)) * thue_suat / 100), StartUpTrans.M_ROUND);
                                    drv["thue_nt"] = LorlaNor.SysFunc.Round(((ParseDecimal(drv["tien_nt2"], 0) - ParseDecimal(drv["ck_nt"], 0)) * thue_suat / 100), StartUpTrans.M_ROUND_NT);

                                t_thue_sau += ParseDecimal(drv["thue"], 0);
                                t_thue_sau_nt += ParseDecimal(drv["thue_nt"], 0);

                                t_thue = ParseDecimal(drv["t_thue"], 0);
                                t_thue_nt = ParseDecimal(drv["t_thue_nt"], 0);
                                sua = true;
                            }
                        }
                    }
                    // kiem tra lai thue neu chia thue khong hop ly
                    if (sua)
                    {
                        // The last voucher has no later change of stt_rec, so its correction is
                        // applied here, after the loop.
                        if (t_thue != t_thue_sau || t_thue_nt != t_thue_sau_nt)
                        {
                            row = row == null ? ds.Tables[table_name].Select("stt_rec = '" + stt_rec0 + "'")[0] : row;
                             row["thue"] = ParseDecimal(row["thue"], 0) + (t_thue - t_thue_sau);
                             row["thue_nt"] = ParseDecimal(row["thue_nt"], 0) + (t_thue_nt - t_thue_sau_nt);

                        }
                    }
                    FrmARCTHD7.CalTax2(ds.Tables[table_name]);
                    // With multi-tax and M_THEM_CK_HDDT "2", "TH" and "KT" rows end with zero tax.
                    // Rows with a nonzero ck get their tax recomputed on the full tien2 instead of
                    // tien2 minus ck, and other rows keep the values set above.
                    if (StartUp.M_MUTI_TAX_HDDT == "1")
                    {
                        // tinh tien thue tren chiet khau
                        if (JalroTra.StartupBase.SysObj.GetOption("M_THEM_CK_HDDT").ToString().Trim() == "2")
                        {
                            for (int i = 0; i < ds.Tables[table_name].Rows.Count;i++ )
                            {
                                var drv =ds.Tables[table_name].Rows[i];
                                if (!drv["sd_hddt_yn"].ToString().Trim().Equals("0"))
                                {
                                    decimal thue_suati = JalroTra.Sys.Data.ToDec(drv["thue_suati"]);
                                    string ma_thue_i = drv["ma_thue_i"].ToString().Trim();
                                    if (ma_thue_i == "TH" ||ma_thue_i  == "KT")
                                    {
                                        drv["thue_nt"] = drv["thue"] = 0;
                                    }else
                                    {
                                       
                                        if (JalroTra.Sys.Data.ToDec(drv["ck"]) != 0)
                                        {
                                            drv["thue_nt"] =LorlaNor.SysFunc.Round( JalroTra.Sys.Data.ToDec(drv["tien_nt2"]) * thue_suati / 100, StartUpTrans.M_ROUND_NT);
                                            
                                            drv["thue"] = LorlaNor.SysFunc.Round(JalroTra.Sys.Data.ToDec(drv["tien2"]) * thue_suati / 100, StartUpTrans.M_ROUND);
                                        }
                                    }

                                }
                            }
                        }
                    }
                    // AcceptChanges leaves every edit as unchanged data before the table is bound.
                    ds.Tables[table_name].AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Sums a nullable decimal column over one voucher's rows, ignoring deleted and detached
        /// rows and DBNull cells. The stored stt_rec is compared exactly, without trimming, against
        /// the trimmed key the callers pass. No matching row gives 0. Field&lt;decimal?&gt; throws
        /// InvalidCastException when the column holds another type.
        /// </summary>
        private decimal SumFunction(DataTable datatable , string columnname , string stt_rec)
        {
            decimal result = 0;
            decimal? value = (from r in datatable.AsEnumerable()
                              where r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached
                              where r.Field<string>("stt_rec") == stt_rec
                              select r.Field<decimal?>(columnname)).Sum();
            if (value.HasValue)
                result = (Convert.ToDecimal(value));
            return result;
        }
        /// <summary>
        /// A null object falls back to the default's own text; any text that does not parse gives
        /// 0.
        /// </summary>
        public int ParseInt(object obj, int defaultvalue)
        {
            int result = defaultvalue;
            int.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out result);
            return result;
        }
        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// LostFocus bubbles up from parts inside the editor, so the work runs only when focus has
        /// left the control as a whole. An empty value becomes 0, and the value is written to the
        /// current voucher's so_ct_goc.
        /// </summary>
        private void txtctu0_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtctu0.IsFocusWithin)
            {
                if (Convert.ToString(txtctu0.Value) == "")
                    txtctu0.Value = 0;
                dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Value;
            }
        }

        /// <summary>
        /// Uses the same focus test as txtctu0: an empty copies value becomes 0 when focus leaves
        /// the control.
        /// </summary>
        private void txtlien_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtlien.IsFocusWithin)
            {
                if (Convert.ToString(txtlien.Value) == "")
                    txtlien.Value = 0;
            }
        }

        /// <summary>
        /// Exports the current voucher to PDF only when exactly one header row is visible. The file
        /// name comes from StartUpTrans for that header row. Here hddt runs before InsertSubRow and
        /// UpdateInDataV2 is not called; ResetData afterwards restores dsSource.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (dsSource.Tables[0].DefaultView.Count == 1)
            {
                string fileName = StartUpTrans.GetFileNameExportWithSignature(dsSource.Tables["TablePH"].DefaultView[0]);

                // The Win32 handle of this window, passed along to the export call.
                IntPtr h = new WindowInteropHelper(this).Handle;

                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();

                if (GridSearch.IsSelectedInlt)
                    LoadDsSourceInLT(stt_rec);
                hddt();
                InsertSubRow();
                GridSearch.V_XuatPdf(fileName, h);
                ResetData();
            }
        }
      
        /// <summary>
        /// True when the active layout's nhom_bc is "VcIn"; those layouts print data from
        /// StartUp.GetPhieuht instead of dsSource. The cast needs an active record that is a
        /// DataRecord.
        /// </summary>
        private bool IsPhieuht()
        {
            DataRecord record = (DataRecord)this.GridSearch.XGReport.ActiveRecord;
            DataRowView drv = record.DataItem as DataRowView;
            string nhom_bc = drv["nhom_bc"].ToString().Trim();
            return (nhom_bc == "VcIn");
        }

        private void txtHTTT_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Rewrites the current voucher in dsSource for e-invoice printing. It acts only when the
        /// active layout is not is_hddt, StartUp.M_SD_HDDT is "1" and the voucher's sd_hddt_yn is
        /// not "0". Non-blank e-invoice serial, number and template replace the printed ones. For a
        /// reduction adjustment (so_ct_dc set, M_TT_AD_HDDT equal to 2 and is_dc_giam "1") it
        /// negates the header totals and the line amounts.
        /// </summary>
        private void hddt()
        {
            DataRowView drvMP = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;

            if (!drvMP["is_hddt"].ToString().Equals("1"))
            {
                if (StartUp.M_SD_HDDT.Equals("1") && !dsSource.Tables["TablePH"].DefaultView[0]["sd_hddt_yn"].ToString().Trim().Equals("0"))
                {
                    if (dsSource.Tables["TablePH"].DefaultView[0]["so_seri_hddt"].ToString().Trim() != string.Empty)
                        dsSource.Tables["TablePH"].DefaultView[0]["so_seri"] = dsSource.Tables["TablePH"].DefaultView[0]["so_seri_hddt"].ToString();
                  
                    if (dsSource.Tables["TablePH"].DefaultView[0]["so_ct_hddt"].ToString().Trim() != string.Empty)
                        dsSource.Tables["TablePH"].DefaultView[0]["so_ct"] = dsSource.Tables["TablePH"].DefaultView[0]["so_ct_hddt"].ToString();
                  
                    if (dsSource.Tables["TablePH"].DefaultView[0]["mau_hddt"].ToString().Trim() != string.Empty)
                        dsSource.Tables["TablePH"].DefaultView[0]["mau_hd"] = dsSource.Tables["TablePH"].DefaultView[0]["mau_hddt"].ToString();
                    // truong hop la điều chỉnh giảm thì bắn tiền thành số âm.
                    string so_ct_dc = dsSource.Tables["TablePH"].DefaultView[0]["so_ct_dc"].ToString().Trim();
                    if (so_ct_dc != string.Empty)
                    {
                        if (StartUp.M_TT_AD_HDDT.Equals(2) && dsSource.Tables["TablePH"].DefaultView[0]["is_dc_giam"].ToString().Trim().Equals("1"))
                        {
                            // The 32 header totals negated for a reduction adjustment. Each must
                            // exist in TablePH or the indexer throws, and a DBNull or unparsable
                            // total is written as 0.
                            string[] s = { "t_tien2", "t_tien_nt2", "t_thue"            , "t_thue_nt"
                                         , "t_tt"   , "t_tt_nt"   , "t_thuefree"        , "t_thue0"
                                         , "t_thue5", "t_thue10"  , "t_tien_sau_ck_nt"  , "t_tien_sau_ck"
                                         , "t_tien_hangfree"  , "t_tien_hang0"
                                         , "t_tien_hang5"     , "t_tien_hang10"
                                         , "t_thanh_toanfree" , "t_thanh_toan0"
                                         , "t_thanh_toan5"    , "t_thanh_toan10"
                                         , "t_thuefree_nt"    , "t_thue0_nt"
                                         , "t_thue5_nt"       , "t_thue10_nt"
                                         , "t_tien_hangfree_nt"     , "t_tien_hang0_nt"
                                         , "t_tien_hang5_nt"        , "t_tien_hang10_nt"
                                         , "t_thanh_toanfree_nt"    , "t_thanh_toan0_nt"
                                         , "t_thanh_toan5_nt"       , "t_thanh_toan10_nt"
                                           } ;
                            foreach(string key in s)
                                dsSource.Tables[0].DefaultView[0][key] =    
                                    -ParseDecimal(dsSource.Tables[0].DefaultView[0][key]  , 0);
                            // Each visible line except stt_rec0 "999" has its price, amount and
                            // tax negated in both currencies. Example: tien2 500000 becomes
                            // -500000, and running the step again gives 500000 back.
                            foreach(DataRowView cit in dsSource.Tables["TableCT"].DefaultView)
                            {
                                if (!cit["stt_rec0"].ToString().Trim().Equals("999"))
                                {
                                    decimal gia2 = 0;
                                    decimal.TryParse(cit["gia2"].ToString().Trim(), out gia2);
                                    cit["gia2"] = -gia2;
                                    decimal gia_nt2 = 0;
                                    decimal.TryParse(cit["gia_nt2"].ToString().Trim(), out gia_nt2);
                                    cit["gia_nt2"] = -gia_nt2;
                                    decimal tien2 = 0;
                                    decimal.TryParse(cit["tien2"].ToString().Trim(), out tien2);
                                    cit["tien2"] = -tien2;
                                    decimal tien_nt2 = 0;
                                    decimal.TryParse(cit["tien_nt2"].ToString().Trim(), out tien_nt2);
                                    cit["tien_nt2"] = -tien_nt2;
                                    decimal thue = 0;
                                    decimal.TryParse(cit["thue"].ToString().Trim(), out thue);
                                    cit["thue"] = -thue;
                                    decimal thue_nt = 0;
                                    decimal.TryParse(cit["thue_nt"].ToString().Trim(), out thue_nt);
                                    cit["thue_nt"] = -thue_nt;

                                }
                            }
                        }
                    }
                    // Only the changes to TablePH are accepted; edits on TableCT stay pending.
                    dsSource.Tables["TablePH"].AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Same steps applied to another set, used for the batch PDF export. The gate reads
        /// sd_hddt_yn from the header of ds.
        /// </summary>
        private void hddt(DataSet ds)
        {
            DataRowView drvMP = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;

            if (!drvMP["is_hddt"].ToString().Equals("1"))
            {
                if (StartUp.M_SD_HDDT.Equals("1") && !ds.Tables["TablePH"].DefaultView[0]["sd_hddt_yn"].ToString().Trim().Equals("0"))
                {
                    #region data
                    // As in the single-voucher form, a non-blank e-invoice serial, number and
                    // template replace the printed ones on the current header row of ds.
                    if (ds.Tables["TablePH"].DefaultView[0]["so_seri_hddt"].ToString().Trim() != string.Empty)
                        ds.Tables["TablePH"].DefaultView[0]["so_seri"] = ds.Tables["TablePH"].DefaultView[0]["so_seri_hddt"].ToString();
                  
                    if (ds.Tables["TablePH"].DefaultView[0]["so_ct_hddt"].ToString().Trim() != string.Empty)
                        ds.Tables["TablePH"].DefaultView[0]["so_ct"] = ds.Tables["TablePH"].DefaultView[0]["so_ct_hddt"].ToString();
                  
                    if (ds.Tables["TablePH"].DefaultView[0]["mau_hddt"].ToString().Trim() != string.Empty)
                        ds.Tables["TablePH"].DefaultView[0]["mau_hd"] = ds.Tables["TablePH"].DefaultView[0]["mau_hddt"].ToString();
                    
                    // truong hop la điều chỉnh giảm thì bắn tiền thành số âm.
                    string so_ct_dc = ds.Tables["TablePH"].DefaultView[0]["so_ct_dc"].ToString().Trim();
                    if (so_ct_dc != string.Empty)
                    {
                        if (StartUp.M_TT_AD_HDDT.Equals(2) && ds.Tables["TablePH"].DefaultView[0]["is_dc_giam"].ToString().Trim().Equals("1"))
                        {
                            string[] s = { "t_tien2", "t_tien_nt2", "t_thue"            , "t_thue_nt"
                                         , "t_tt"   , "t_tt_nt"   , "t_thuefree"        , "t_thue0"
                                         , "t_thue5", "t_thue10"  , "t_tien_sau_ck_nt"  , "t_tien_sau_ck"
                                         , "t_tien_hangfree"  , "t_tien_hang0"
                                         , "t_tien_hang5"     , "t_tien_hang10"
                                         , "t_thanh_toanfree" , "t_thanh_toan0"
                                         , "t_thanh_toan5"    , "t_thanh_toan10"
                                         , "t_thuefree_nt"    , "t_thue0_nt"
                                         , "t_thue5_nt"       , "t_thue10_nt"
                                         , "t_tien_hangfree_nt"     , "t_tien_hang0_nt"
                                         , "t_tien_hang5_nt"        , "t_tien_hang10_nt"
                                         , "t_thanh_toanfree_nt"    , "t_thanh_toan0_nt"
                                         , "t_thanh_toan5_nt"       , "t_thanh_toan10_nt"
                                           } ;
                            foreach(string key in s)
                                ds.Tables[0].DefaultView[0][key] =    
                                    -ParseDecimal(ds.Tables[0].DefaultView[0][key]  , 0);
                            foreach(DataRowView cit in ds.Tables["TableCT"].DefaultView)
                            {
                                if (!cit["stt_rec0"].ToString().Trim().Equals("999"))
                                {
                                    decimal gia2 = 0;
                                    decimal.TryParse(cit["gia2"].ToString().Trim(), out gia2);
                                    cit["gia2"] = -gia2;
                                    decimal gia_nt2 = 0;
                                    decimal.TryParse(cit["gia_nt2"].ToString().Trim(), out gia_nt2);
                                    cit["gia_nt2"] = -gia_nt2;
                                    decimal tien2 = 0;
                                    decimal.TryParse(cit["tien2"].ToString().Trim(), out tien2);
                                    cit["tien2"] = -tien2;
                                    decimal tien_nt2 = 0;
                                    decimal.TryParse(cit["tien_nt2"].ToString().Trim(), out tien_nt2);
                                    cit["tien_nt2"] = -tien_nt2;
                                    decimal thue = 0;
                                    decimal.TryParse(cit["thue"].ToString().Trim(), out thue);
                                    cit["thue"] = -thue;
                                    decimal thue_nt = 0;
                                    decimal.TryParse(cit["thue_nt"].ToString().Trim(), out thue_nt);
                                    cit["thue_nt"] = -thue_nt;

                                }
                            }
                        }
                    }
                    ds.Tables["TablePH"].AcceptChanges(); 
                    #endregion
                }
            }
        }

        /// <summary>
        /// Does the work of hddt on a flattened continuous table, row by row. It returns at once
        /// for is_hddt layouts or when M_SD_HDDT is "0", and skips rows with sd_hddt_yn "0". Every
        /// other row gets its e-invoice serial, number and template. Rows of a reduction adjustment
        /// also get their header totals and line amounts negated.
        /// </summary>
        private void hddtLT(DataSet ds , string table_name)
        {
            DataRowView drvMP = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            if (drvMP["is_hddt"].ToString().Equals("1") || StartUp.M_SD_HDDT.Equals("0")) return;
         
            for (int y = 0; y < ds.Tables[table_name].Rows.Count; y++)
            {

                System.Data.DataRow dri = ds.Tables[table_name].Rows[y];
                string stt_rec = dri["stt_rec"].ToString().Trim();
                if (dri["sd_hddt_yn"].ToString().Trim().Equals("0"))
                    continue;

                if (dri["so_seri_hddt"].ToString().Trim() != string.Empty)
                    dri["so_seri"] = dri["so_seri_hddt"].ToString();
                if (dri["so_ct_hddt"].ToString().Trim() != string.Empty)
                    dri["so_ct"] = dri["so_ct_hddt"].ToString();
                if (dri["mau_hddt"].ToString().Trim() != string.Empty)
                    dri["mau_hd"] = dri["mau_hddt"].ToString();
                
                // truong hop la điều chỉnh giảm thì bắn tiền thành số âm.
                string so_ct_dc = dri["so_ct_dc"].ToString().Trim();
                // A row without so_ct_dc gets only the number rewrite.
                if (so_ct_dc == "") continue;
                if (StartUp.M_TT_AD_HDDT.Equals(2) && dri["is_dc_giam"].ToString().Trim().Equals("1"))
                {
                    {
                        // The 32 header totals followed by the six line columns, all held on the
                        // same flattened row.
                        string[] s = { "t_tien2", "t_tien_nt2", "t_thue"            , "t_thue_nt"
                                         , "t_tt"   , "t_tt_nt"   , "t_thuefree"        , "t_thue0"
                                         , "t_thue5", "t_thue10"  , "t_tien_sau_ck_nt"  , "t_tien_sau_ck"
                                         , "t_tien_hangfree"  , "t_tien_hang0"
                                         , "t_tien_hang5"     , "t_tien_hang10"
                                         , "t_thanh_toanfree" , "t_thanh_toan0"
                                         , "t_thanh_toan5"    , "t_thanh_toan10"
                                         , "t_thuefree_nt"    , "t_thue0_nt"
                                         , "t_thue5_nt"       , "t_thue10_nt"
                                         , "t_tien_hangfree_nt"     , "t_tien_hang0_nt"
                                         , "t_tien_hang5_nt"        , "t_tien_hang10_nt"
                                         , "t_thanh_toanfree_nt"    , "t_thanh_toan0_nt"
                                         , "t_thanh_toan5_nt"       , "t_thanh_toan10_nt"
                                   ,"gia2","gia_nt2","tien2","tien_nt2","thue","thue_nt"} ;
                        string[] col = { "gia2", "gia_nt2", "tien2", "tien_nt2", "thue", "thue_nt" };
                        foreach (string column in s)
                        {

                            // Header totals are always negated, a DBNull becoming 0; the six line
                            // columns are negated only when they hold a value, so empty line cells
                            // stay DBNull.
                            if (!col.Any(x => x == column) || ds.Tables[table_name].Rows[y][column] != DBNull.Value)
                            {
                                ds.Tables[table_name].Rows[y][column] = -ParseDecimal(ds.Tables[table_name].Rows[y][column], 0);
                            }
                        }
                    }
                }
            }
            ds.Tables[table_name].AcceptChanges();
        }

        /// <summary>
        /// Writes the current voucher's ht_tt from DsTrans into table phin, keyed by stt_rec, with
        /// both values passed as parameters.
        /// </summary>
        private void ht_tt()
        {
            System.Data.SqlClient.SqlCommand ssql = new System.Data.SqlClient.SqlCommand("update phin set ht_tt= @ht_tt where stt_rec=@stt_rec");
            ssql.Parameters.Add("@ht_tt", System.Data.SqlDbType.NVarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ht_tt"].ToString();
            ssql.Parameters.Add("@stt_rec", System.Data.SqlDbType.NVarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            JalroTra.Sql.ExcuteNonQuery(ssql);
        }

        /// <summary>
        /// The file name for one voucher is ngay_ct as yyyyMMdd, then ma_qs and so_ct trimmed,
        /// joined by underscores and passed through LorlaNor.SysFunc.DeleteSpecialCharacter.
        /// </summary>
        public string GetFilePDFName(System.Data.DataRow dr)
        {
            string s = "";
            s = string.Format("{0}_{1}_{2}", System.Convert.ToDateTime(dr["ngay_ct"]).ToString("yyyyMMdd"), dr["ma_qs"].ToString().Trim(), dr["so_ct"].ToString().Trim());
            return LorlaNor.SysFunc.DeleteSpecialCharacter(JalroTra.StartupBase.SysObj,s);
        }
        private void btnPDF_lt_Click(object sender, RoutedEventArgs e)
        {
            ExportPDT_LT();
        }
        /// <summary>
        /// Exports every voucher of DsTrans to PDF in a folder the user picks. Self-printed nd51
        /// layouts need a login when an e-invoice voucher is present. Self-printed layouts under
        /// StartUp.IsQLHD are refused with a message, and the form stays open. Each voucher gets
        /// its own one-voucher data set, built as in the constructor, and its own file name.
        /// Afterwards the user may open the folder, and the form closes.
        /// </summary>
        public void ExportPDT_LT()
        {
            bool start = false;
            string folder_path = "";
            if (GridSearch.XGReport.ActiveRecord == null)
                return;
            DataRowView drvMP = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            string mau_tu_in = drvMP["mau_tu_in"].ToString();
            //Kiểm tra lưới có chứng từ thuộc hóa đơn điện tử
            bool isHoaDonDienTu = false;
            // Header rows are scanned from index 1, like in the export loop below.
            for (int i = 1; i < dsSource.Tables[0].Rows.Count; i++)
            {
                if (!dsSource.Tables[0].Rows[i]["tinh_trang_hddt"].ToString().Equals("0"))
                {
                    isHoaDonDienTu = true;
                    break;
                }
            }
            if (isHoaDonDienTu)
            {
                string nd51 = drvMP["nd51"].ToString();
                //Nếu chứng từ xuất ra hóa đơn tự in thì nhập password
                if (mau_tu_in == "1" && nd51 == "1")
                {
                    FrmLogin frmlogin = new FrmLogin();
                    frmlogin.ShowDialog();
                    if (!frmlogin.IsLogined)
                        return;
                }
            }

            // Nếu HĐ tự phát hành thì không cho xuất PDF
            if (StartUp.IsQLHD && mau_tu_in == "1")
            {
                JalroTra.ExMessageBox.Show(3952, "Có chứng từ thuộc mẫu hóa đơn tự in, không xuất PDF liên tục được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                IntPtr h = new WindowInteropHelper(this).Handle;
                // With M_IN_HOI_CK "1" export runs only when the user confirms, otherwise it runs
                // without asking. When not confirmed, nothing is exported and the form just closes.
                bool hoi_ck = JalroTra.StartupBase.SysObj.GetOption("M_IN_HOI_CK").ToString() == "1";
                {
                    if (!hoi_ck || JalroTra.ExMessageBox.Show(4002, "Có chắc chắn xuất PDF tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog())
                        {
                            System.Windows.Forms.DialogResult result = folderBrowserDialog1.ShowDialog();
                            // A cancelled folder dialog exports nothing and start stays false, so
                            // no prompt about the folder follows.
                            if (result == System.Windows.Forms.DialogResult.OK)
                            {
                                folder_path = folderBrowserDialog1.SelectedPath;
                                {

                                    for (int i = 1; i < SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count; i++)
                                    {
                                        // These vouchers are skipped: status "3", and e-invoice
                                        // vouchers whose ma_dvcs differs from the first row of
                                        // SysObj.DmdvcsInfo.
                                        if (dsSource.Tables[0].Rows[i]["status"].ToString() == "3" || (!dsSource.Tables[0].Rows[i]["sd_hddt_yn"].ToString().Equals("0")
                                            && !StartupBase.SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString().Trim().Equals(dsSource.Tables[0].Rows[i]["ma_dvcs"].ToString().Trim())))
                                            continue;
                                        string stt_recDs = dsSource.Tables[0].Rows[i]["stt_rec"].ToString();
                                        string filename = GetFilePDFName(dsSource.Tables[0].Rows[i]);
                                        if (GridSearch.IsSelectedInlt)
                                        {
                                            LoadDsSourceInLT(stt_recDs);
                                            GridSearch.V_XuatPdf_LT(folder_path, filename, new WindowInteropHelper(this).Handle);
                                        }
                                        else
                                        {
                                            DataSet DsPrintLT = new DataSet();
                                            // Clone gives TablePH's schema without rows; adding
                                            // ItemArray copies the values, so the dsSource row is
                                            // neither moved nor changed.
                                            System.Data.DataTable tablePH = dsSource.Tables[0].Clone();
                                            DataRow row = dsSource.Tables[0].Rows[i];
                                            tablePH.Rows.Add(row.ItemArray);
                                            tablePH.TableName = "TablePH";

                                            // ToTable builds a new table with only this voucher's
                                            // lines. Setting the filter on dsSource's own view
                                            // leaves that view pointed at the last exported
                                            // voucher.
                                            DataView dv = dsSource.Tables[1].DefaultView;
                                            dv.RowFilter = " stt_rec= '" + stt_recDs + "'";
                                            DataTable table = dv.ToTable();
                                            System.Data.DataTable tableCT = table;
                                            tableCT.TableName = "TableCT";

                                            tablePH.DefaultView.RowFilter = " stt_rec= '" + stt_recDs + "'";
                                            tableCT.DefaultView.RowFilter = " stt_rec= '" + stt_recDs + "'";
                                            tableCT.DefaultView.Sort = "stt_rec0";

                                            DsPrintLT.Tables.Add(tablePH);

                                            // Lines are numbered from 1 in table order, and only
                                            // when an stt column exists.
                                            for (int iRow = 0; iRow < tableCT.Rows.Count; iRow++)
                                            {
                                                if (tableCT.Columns.Contains("stt"))
                                                {
                                                    tableCT.Rows[iRow]["stt"] = iRow + 1;
                                                }
                                            }
                                            tableCT.AcceptChanges();

                                            DsPrintLT.Tables.Add(tableCT);
                                            StartUp.GetDmnt(DsPrintLT);

                                            DsPrintLT.Tables.Add(CreateTableInfo().Copy());
                                            DsPrintLT.Tables.Add(CreateTableMST(StartUp.M_MA_THUE, "TableMST_NB").Copy());
                                            // The buyer tax-code table comes from the single
                                            // header row of the new set.
                                            DsPrintLT.Tables.Add(CreateTableMST(DsPrintLT.Tables["TablePH"].Rows[0]["ma_so_thue"].ToString().TrimEnd(), "TableMST_NM").Copy());

                                            CreateFormatMoney(DsPrintLT);

                                            // Uses the preview order: totals and taxes, then
                                            // discount rows, then the e-invoice rewrite, all
                                            // applied to this voucher's set only.
                                            UpdateInDataV2(DsPrintLT);
                                            DsPrintLT = InsertSubRow2(DsPrintLT);
                                            hddt(DsPrintLT);

                                            GridSearch.DSource = DsPrintLT;
                                            GridSearch.V_XuatPdf_LT(folder_path, filename, h);
                                        }
                                    }

                                    // start becomes true once the loop has run, even when every
                                    // voucher was skipped.
                                    start = true;
                                }
                            }
                        }
                    }
                }
                if (start)
                {
                    // The default answer is No; Yes opens the folder through Process.Start.
                    if (JalroTra.ExMessageBox.Show(3901, "Chương trình đã thực hiện xong, có muốn mở thư mục chứa tệp PDF?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        System.Diagnostics.Process.Start(folder_path);
                }
                this.Close();
            }
        }


        /// <summary>
        /// Adds discount rows for one voucher to a flattened continuous table, following
        /// InsertSubRow's two modes. row0 is the voucher's first row and supplies its totals, flags
        /// and tax codes. Each added row gets the voucher's id_grp and the next stt after the one
        /// given, plus the header fields read later from every row. Example: a group whose highest
        /// stt is 4, with two discounted tax groups, gets rows numbered 5 and 6.
        /// </summary>
        private void InsertRowCT3(DataTable dt, string stt_rec , int id_grp , int stt , string nd51)
        {
            DataRow row0 = dt.Select("stt_rec = '" + stt_rec + "'")[0];
            DataRecord record = GridSearch.XGReport.ActiveRecord as DataRecord;

            // Convert.ToDecimal reads the totals directly, so a DBNull in t_ck or t_ck_nt throws
            // InvalidCastException.
            decimal t_ck = Convert.ToDecimal(row0["t_ck"]);
            decimal t_ck_nt = Convert.ToDecimal(row0["t_ck_nt"]);
            string M_THEM_CK_HDDT = JalroTra.StartupBase.SysObj.GetOption("M_THEM_CK_HDDT").ToString().Trim();
            if (M_THEM_CK_HDDT == "1" || (StartUp.M_MUTI_TAX_HDDT != "1" && M_THEM_CK_HDDT == "2"))
            {
                // Unlike InsertSubRow, any nonzero discount adds a row, a negative one included.
                if (t_ck != 0 || t_ck_nt != 0)
                {
                    DataRow row = dt.NewRow();

                    row["id_grp"] = id_grp;
                    row["stt"] = stt = stt + 1;
                    row["stt_rec"] = stt_rec;
                    row["stt_rec0"] = -1;
                    if (M_TEN_CK == "1" && row0["gc_thue"].ToString().Trim()!="")
                        row["ten_vt"] = row0["gc_thue"].ToString().Trim() ;
                    else
                        row["ten_vt"] = "Chiết khấu";
                    if (record != null)
                        row["dien_giaii"] = record.Cells["lan"].Value.ToString().Trim().ToLower().Equals("anh") ? "Discount" : "Chiết khấu";
                    row["tien2"] = t_ck;
                    row["tien_nt2"] = t_ck_nt;
                    if (StartUp.M_MUTI_TAX_HDDT != "1" && M_THEM_CK_HDDT == "2")
                    {
                        row["ma_thue_i"] = row0["ma_thue"].ToString().Trim();
                        // The rate is written as trimmed text and converted to the column's type
                        // when stored.
                        row["thue_suati"] = row0["thue_suat"].ToString().Trim();
                        decimal thue_suat =Convert.ToDecimal( row0["thue_suat"].ToString().Trim());
                        row["thue"] = LorlaNor.SysFunc.Round(t_ck * thue_suat / 100  , StartUpTrans.M_ROUND);
                        row["thue_nt"] = LorlaNor.SysFunc.Round(t_ck_nt * thue_suat / 100 , StartUpTrans.M_ROUND_NT);
                    }
                    else
                    {
                        row["ma_thue_i"] = "00";
                        row["thue_suati"] = 0;
                        row["thue"] = LorlaNor.SysFunc.Round(0d , StartUpTrans.M_ROUND);
                        row["thue_nt"] = LorlaNor.SysFunc.Round(0d , StartUpTrans.M_ROUND_NT);
                    }
                    // Header values are copied onto the discount row because UpdateInDataLT,
                    // hddtLT and the layout read them per row; for a reduction adjustment hddtLT
                    // then negates this row like the others.
                    row["is_dc_giam"] = row0["is_dc_giam"];
                    row["so_ct_dc"] = row0["so_ct_dc"];
                    row["sd_hddt_yn"] = row0["sd_hddt_yn"];
                    row["t_tien2"] = row0["t_tien2"];
                    row["t_tien_nt2"] = row0["t_tien_nt2"];
                    row["t_thue"] = row0["t_thue"];
                    row["t_thue_nt"] = row0["t_thue_nt"];
                    row["t_tt"] = row0["t_tt"];
                    row["t_tt_nt"] = row0["t_tt_nt"];
                    row["t_tien_sau_ck"] = row0["t_tien_sau_ck"];
                    row["t_tien_sau_ck_nt"] = row0["t_tien_sau_ck_nt"];
                    row["ma_thuefree"] = row0["ma_thuefree"];
                    row["ma_thue0"] = row0["ma_thue0"];
                    row["ma_thue5"] = row0["ma_thue5"];
                    row["ma_thue10"] = row0["ma_thue10"];
                    dt.Rows.Add(row);
                }
            }
            else if (StartUp.M_MUTI_TAX_HDDT == "1" && M_THEM_CK_HDDT == "2")
            {
            
                // The same six rate groups as InsertSubRow, taken from every row of dt that
                // belongs to stt_rec.
                var tblCT005 = from DataRow r in dt.Select()
                               where JalroTra.Sys.Data.ToDec(r["thue_suati"]) == 0 && r["ma_thue_i"].ToString().Trim() != "KT" && r["ma_thue_i"].ToString().Trim() != "TH" && r["stt_rec"].ToString().Trim() == stt_rec
                               select r;
                var tblCT05 = from DataRow r in dt.Select()
                              where JalroTra.Sys.Data.ToDec(r["thue_suati"]) == 5 && r["stt_rec"].ToString().Trim() == stt_rec
                              select r;
                var tblCT08 = from DataRow r in dt.Select()
                              where JalroTra.Sys.Data.ToDec(r["thue_suati"]) == 8 && r["stt_rec"].ToString().Trim() == stt_rec
                              select r;
                var tblCT10 = from DataRow r in dt.Select()
                              where JalroTra.Sys.Data.ToDec(r["thue_suati"]) == 10 && r["stt_rec"].ToString().Trim() == stt_rec
                              select r;
                var tblCTKHAC = from DataRow r in dt.Select()
                                where JalroTra.Sys.Data.ToDec(r["thue_suati"]) == 0 && r["ma_thue_i"].ToString().Trim() == "KT" && r["stt_rec"].ToString().Trim() == stt_rec
                                select r;
                var tblCTPHI = from DataRow r in dt.Select()
                               where JalroTra.Sys.Data.ToDec(r["thue_suati"]) == 0 && r["ma_thue_i"].ToString().Trim() == "TH" && r["stt_rec"].ToString().Trim() == stt_rec
                               select r;
                if (tblCT005.Count() > 0)
                {
                    // Compute returns DBNull when every ck in the group is DBNull, and
                    // Convert.ToDecimal then throws InvalidCastException.
                    decimal t_ck005 = Convert.ToDecimal(dt.Compute("Sum(ck)", "thue_suati = 0 and ma_thue_i <> 'KT' and ma_thue_i <> 'TH' and stt_rec = '" + stt_rec + "'"));
                    decimal t_ck_nt005 = Convert.ToDecimal(dt.Compute("Sum(ck_nt)", "thue_suati = 0 and ma_thue_i <> 'KT' and ma_thue_i <> 'TH' and stt_rec = '" + stt_rec + "'"));
                    if (t_ck005 != 0 || t_ck_nt005 != 0)
                    {

                        DataRow row = dt.NewRow();
                        row["id_grp"] = id_grp;
                        row["stt"] = stt = stt + 1;

                        row["stt_rec"] = stt_rec;
                        row["stt_rec0"] = -1;
                        if (M_TEN_CK == "1" && row0["gc_thue"].ToString().Trim()!="")
                            row["ten_vt"] = row0["gc_thue"].ToString().Trim();
                        else
                            row["ten_vt"] = "(Chiết khấu)";
                        if (record != null)
                            row["dien_giaii"] = record.Cells["lan"].Value.ToString().Trim().ToLower().Equals("anh") ? "Discount" : "Chiết khấu";
                        row["tien2"] = t_ck005;
                        row["tien_nt2"] = t_ck_nt005;
                        row["thue_suati"] = 0;
                        row["ma_thue_i"] = "00";
                        row["thue"] =0;
                        row["thue_nt"] =0;

                        row["is_dc_giam"] = row0["is_dc_giam"];
                        row["so_ct_dc"] = row0["so_ct_dc"];
                        row["sd_hddt_yn"] = row0["sd_hddt_yn"];
                        row["t_tien2"] = row0["t_tien2"];
                        row["t_tien_nt2"] = row0["t_tien_nt2"];
                        row["t_thue"] = row0["t_thue"];
                        row["t_thue_nt"] = row0["t_thue_nt"];
                        row["t_tt"] = row0["t_tt"];
                        row["t_tt_nt"] = row0["t_tt_nt"];
                        row["t_tien_sau_ck"] = row0["t_tien_sau_ck"];
                        row["t_tien_sau_ck_nt"] = row0["t_tien_sau_ck_nt"];
                        row["ma_thuefree"] = row0["ma_thuefree"];
                        row["ma_thue0"] = row0["ma_thue0"];
                        row["ma_thue5"] = row0["ma_thue5"];
                        row["ma_thue10"] = row0["ma_thue10"];
                        dt.Rows.Add(row);
                    }

                }


                if (tblCT05.Count() > 0)
                {
                    decimal t_ck05 = Convert.ToDecimal(dt.Compute("Sum(ck)", "thue_suati = 5 and stt_rec = '" + stt_rec + "'"));
                    decimal t_ck_nt05 = Convert.ToDecimal(dt.Compute("Sum(ck_nt)", "thue_suati = 5 and stt_rec = '" + stt_rec + "'"));
                    if (t_ck05 != 0 || t_ck_nt05 != 0)
                    {                        
                        DataRow row = dt.NewRow();
                        row["id_grp"] = id_grp;
                        row["stt"] = stt = stt + 1;

                        row["stt_rec"] = stt_rec;
                        row["stt_rec0"] = -1;
                        if (M_TEN_CK == "1" && row0["gc_thue"].ToString().Trim()!="")
                            row["ten_vt"] = row0["gc_thue"].ToString().Trim();
                        else
                            row["ten_vt"] = "(Chiết khấu)";
                        if (record != null)
                            row["dien_giaii"] = record.Cells["lan"].Value.ToString().Trim().ToLower().Equals("anh") ? "Discount" : "Chiết khấu";
                        row["tien2"] = t_ck05;
                        row["tien_nt2"] = t_ck_nt05;
                        row["thue_suati"] = 5;
                        row["ma_thue_i"] = "05";
                        row["thue"] = LorlaNor.SysFunc.Round(t_ck05 * 5 / 100, StartUpTrans.M_ROUND);
                        row["thue_nt"] = LorlaNor.SysFunc.Round(t_ck_nt05 * 5 / 100, StartUpTrans.M_ROUND_NT); 

                        row["is_dc_giam"] = row0["is_dc_giam"];
                        row["so_ct_dc"] = row0["so_ct_dc"];
                        row["sd_hddt_yn"] = row0["sd_hddt_yn"];
                        row["t_tien2"] = row0["t_tien2"];
                        row["t_tien_nt2"] = row0["t_tien_nt2"];
                        row["t_thue"] = row0["t_thue"];
                        row["t_thue_nt"] = row0["t_thue_nt"];
                        row["t_tt"] = row0["t_tt"];
                        row["t_tt_nt"] = row0["t_tt_nt"];
                        row["t_tien_sau_ck"] = row0["t_tien_sau_ck"];
                        row["t_tien_sau_ck_nt"] = row0["t_tien_sau_ck_nt"];
                        row["ma_thuefree"] = row0["ma_thuefree"];
                        row["ma_thue0"] = row0["ma_thue0"];
                        row["ma_thue5"] = row0["ma_thue5"];
                        row["ma_thue10"] = row0["ma_thue10"];
                        dt.Rows.Add(row);
                    }

                }

                if (tblCT08.Count() > 0)
                {
                    decimal t_ck08 = Convert.ToDecimal(dt.Compute("Sum(ck)", "thue_suati = 8 and stt_rec = '" + stt_rec + "'"));
                    decimal t_ck_nt08 = Convert.ToDecimal(dt.Compute("Sum(ck_nt)", "thue_suati = 8 and stt_rec = '" + stt_rec + "'"));
                    if (t_ck08 != 0 || t_ck_nt08 != 0)
                    {                        
                        DataRow row = dt.NewRow();
                        row["id_grp"] = id_grp;
                        row["stt"] = stt = stt + 1;

                        row["stt_rec"] = stt_rec;
                        row["stt_rec0"] = -1;
                        if (M_TEN_CK == "1" && row0["gc_thue"].ToString().Trim()!="")
                            row["ten_vt"] = row0["gc_thue"].ToString().Trim();
                        else
                            row["ten_vt"] = "(Chiết khấu)";
                        if (record != null)
                            row["dien_giaii"] = record.Cells["lan"].Value.ToString().Trim().ToLower().Equals("anh") ? "Discount" : "Chiết khấu";
                        row["tien2"] = t_ck08;
                        row["tien_nt2"] = t_ck_nt08;
                        row["thue_suati"] = 8;
                        row["ma_thue_i"] = "08";
                        row["thue"] = LorlaNor.SysFunc.Round(t_ck08 * 8 / 100, StartUpTrans.M_ROUND);
                        row["thue_nt"] = LorlaNor.SysFunc.Round(t_ck_nt08 * 8 / 100, StartUpTrans.M_ROUND_NT);

                        row["is_dc_giam"] = row0["is_dc_giam"];
                        row["so_ct_dc"] = row0["so_ct_dc"];
                        row["sd_hddt_yn"] = row0["sd_hddt_yn"];
                        row["t_tien2"] = row0["t_tien2"];
                        row["t_tien_nt2"] = row0["t_tien_nt2"];
                        row["t_thue"] = row0["t_thue"];
                        row["t_thue_nt"] = row0["t_thue_nt"];
                        row["t_tt"] = row0["t_tt"];
                        row["t_tt_nt"] = row0["t_tt_nt"];
                        row["t_tien_sau_ck"] = row0["t_tien_sau_ck"];
                        row["t_tien_sau_ck_nt"] = row0["t_tien_sau_ck_nt"];
                        row["ma_thuefree"] = row0["ma_thuefree"];
                        row["ma_thue0"] = row0["ma_thue0"];
                        row["ma_thue5"] = row0["ma_thue5"];
                        row["ma_thue10"] = row0["ma_thue10"];
                        dt.Rows.Add(row);
                    }
                }
                if (tblCT10.Count() > 0)
                {
                    decimal t_ck05 = Convert.ToDecimal(dt.Compute("Sum(ck)", "thue_suati = 10 and stt_rec = '" + stt_rec + "'"));
                    decimal t_ck_nt05 = Convert.ToDecimal(dt.Compute("Sum(ck_nt)", "thue_suati = 10 and stt_rec = '" + stt_rec + "'"));
                    if (t_ck05 != 0 || t_ck_nt05 != 0)
                    {
                      
                        DataRow row = dt.NewRow();
                        row["id_grp"] = id_grp;
                        row["stt"] = stt = stt + 1;

                        row["stt_rec"] = stt_rec;
                        row["stt_rec0"] = -1;
                        if (M_TEN_CK == "1" && row0["gc_thue"].ToString().Trim()!="")
                            row["ten_vt"] = row0["gc_thue"].ToString().Trim();
                        else
                            row["ten_vt"] = "(Chiết khấu)";
                        if (record != null)
                            row["dien_giaii"] = record.Cells["lan"].Value.ToString().Trim().ToLower().Equals("anh") ? "Discount" : "Chiết khấu";
                        row["tien2"] = t_ck05;
                        row["tien_nt2"] = t_ck_nt05;
                        row["thue_suati"] = 10;
                        row["ma_thue_i"] = "10";
                        row["thue"] = LorlaNor.SysFunc.Round(t_ck05 * 10 / 100, StartUpTrans.M_ROUND);
                        row["thue_nt"] = LorlaNor.SysFunc.Round(t_ck_nt05 * 10 / 100, StartUpTrans.M_ROUND_NT);
                        row["is_dc_giam"] = row0["is_dc_giam"];
                        row["so_ct_dc"] = row0["so_ct_dc"];
                        row["sd_hddt_yn"] = row0["sd_hddt_yn"];
                        row["t_tien2"] = row0["t_tien2"];
                        row["t_tien_nt2"] = row0["t_tien_nt2"];
                        row["t_thue"] = row0["t_thue"];
                        row["t_thue_nt"] = row0["t_thue_nt"];
                        row["t_tt"] = row0["t_tt"];
                        row["t_tt_nt"] = row0["t_tt_nt"];
                        row["t_tien_sau_ck"] = row0["t_tien_sau_ck"];
                        row["t_tien_sau_ck_nt"] = row0["t_tien_sau_ck_nt"];
                        row["ma_thuefree"] = row0["ma_thuefree"];
                        row["ma_thue0"] = row0["ma_thue0"];
                        row["ma_thue5"] = row0["ma_thue5"];
                        row["ma_thue10"] = row0["ma_thue10"];
                        dt.Rows.Add(row);
                    }

                }
                if (tblCTKHAC.Count() > 0)
                {
                    decimal t_ck08 = Convert.ToDecimal(dt.Compute("Sum(ck)", "thue_suati = 0 and ma_thue_i = 'KT' and stt_rec = '" + stt_rec + "'"));
                    decimal t_ck_nt08 = Convert.ToDecimal(dt.Compute("Sum(ck_nt)", "thue_suati = 0 and ma_thue_i = 'KT' and stt_rec = '" + stt_rec + "'"));
                    if (t_ck08 != 0 || t_ck_nt08 != 0)
                    {                       
                        DataRow row = dt.NewRow();
                        row["id_grp"] = id_grp;
                        row["stt"] = stt = stt + 1;

                        row["stt_rec"] = stt_rec;
                        row["stt_rec0"] = -1;
                        if (M_TEN_CK == "1" && row0["gc_thue"].ToString().Trim()!="")
                            row["ten_vt"] = row0["gc_thue"].ToString().Trim();
                        else
                            row["ten_vt"] = "(Chiết khấu)";
                        if (record != null)
                            row["dien_giaii"] = record.Cells["lan"].Value.ToString().Trim().ToLower().Equals("anh") ? "Discount" : "Chiết khấu";
                        row["tien2"] = t_ck08;
                        row["tien_nt2"] = t_ck_nt08;
                        row["thue_suati"] = 0;
                        row["ma_thue_i"] = "KT";
                        row["thue"] = 0;
                        row["thue_nt"] = 0;
                        row["is_dc_giam"] = row0["is_dc_giam"];
                        row["so_ct_dc"] = row0["so_ct_dc"];
                        row["sd_hddt_yn"] = row0["sd_hddt_yn"];
                        row["t_tien2"] = row0["t_tien2"];
                        row["t_tien_nt2"] = row0["t_tien_nt2"];
                        row["t_thue"] = row0["t_thue"];
                        row["t_thue_nt"] = row0["t_thue_nt"];
                        row["t_tt"] = row0["t_tt"];
                        row["t_tt_nt"] = row0["t_tt_nt"];
                        row["t_tien_sau_ck"] = row0["t_tien_sau_ck"];
                        row["t_tien_sau_ck_nt"] = row0["t_tien_sau_ck_nt"];
                        row["ma_thuefree"] = row0["ma_thuefree"];
                        row["ma_thue0"] = row0["ma_thue0"];
                        row["ma_thue5"] = row0["ma_thue5"];
                        row["ma_thue10"] = row0["ma_thue10"];
                        dt.Rows.Add(row);
                    }
                }
                if (tblCTPHI.Count() > 0)
                {
                    decimal t_ck08 = Convert.ToDecimal(dt.Compute("Sum(ck)", "thue_suati = 0 and ma_thue_i = 'TH' and stt_rec = '" + stt_rec + "'"));
                    decimal t_ck_nt08 = Convert.ToDecimal(dt.Compute("Sum(ck_nt)", "thue_suati = 0 and ma_thue_i = 'TH' and stt_rec = '" + stt_rec + "'"));
                    if (t_ck08 != 0 || t_ck_nt08 != 0)
                    {
                       
                        DataRow row = dt.NewRow();
                        row["id_grp"] = id_grp;
                        row["stt"] = stt = stt + 1;

                        row["stt_rec"] = stt_rec;
                        row["stt_rec0"] = -1;
                        if (M_TEN_CK == "1" && row0["gc_thue"].ToString().Trim() != "")
                            row["ten_vt"] = row0["gc_thue"].ToString().Trim();
                        else
                            row["ten_vt"] = "(Chiết khấu)";
                        if (record != null)
                            row["dien_giaii"] = record.Cells["lan"].Value.ToString().Trim().ToLower().Equals("anh") ? "Discount" : "Chiết khấu";
                        row["tien2"] = t_ck08;
                        row["tien_nt2"] = t_ck_nt08;
                        row["thue_suati"] = 0;
                        row["ma_thue_i"] = "TH";
                        row["thue"] = 0;
                        row["thue_nt"] = 0;
                        row["t_tien2"] = row0["t_tien2"];
                        row["is_dc_giam"] = row0["is_dc_giam"];
                        row["so_ct_dc"] = row0["so_ct_dc"];
                        row["sd_hddt_yn"] = row0["sd_hddt_yn"];
                        row["t_tien_nt2"] = row0["t_tien_nt2"];
                        row["t_thue"] = row0["t_thue"];
                        row["t_thue_nt"] = row0["t_thue_nt"];
                        row["t_tt"] = row0["t_tt"];
                        row["t_tt_nt"] = row0["t_tt_nt"];
                        row["t_tien_sau_ck"] = row0["t_tien_sau_ck"];
                        row["t_tien_sau_ck_nt"] = row0["t_tien_sau_ck_nt"];
                        row["ma_thuefree"] = row0["ma_thuefree"];
                        row["ma_thue0"] = row0["ma_thue0"];
                        row["ma_thue5"] = row0["ma_thue5"];
                        row["ma_thue10"] = row0["ma_thue10"];
                        dt.Rows.Add(row);
                    }
                }
            }
            dt.AcceptChanges();
        }

        /// <summary>
        /// Loads the continuous set for every voucher in DsTrans and shows it with V_XemLT; this
        /// path does not call ResetData.
        /// </summary>
        private void BtnXemLT_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null)
                return;
            LoadDsSourceInLT(StartUp.GetSttList(StartUpTrans.DsTrans));
            GridSearch.V_XemLT(StartUpTrans.Ma_ct);
        }

        /// <summary>
        /// Builds and binds the continuous set for the vouchers in sttlist. "VcIn" layouts use
        /// StartUp.GetDsSourceHTLT and stop there. Otherwise StartUp.GetDsSourceLT builds the set
        /// from dsSource. Its flattened table1 gets the ARCTHD7 amount changes when the layout's
        /// ma_file is ARCTHD7, then tax recalculation, discount rows per group, the e-invoice
        /// rewrite, renumbering and GridSearch.InsertSubRowLT.
        /// </summary>
        private void LoadDsSourceInLT(string sttlist)
        {
            if (IsPhieuht())
            {
                GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, sttlist);
                return;
            }
            DataRowView drv = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            string mau_tu_in = drv["mau_tu_in"].ToString();
            DataSet source = StartUp.GetDsSourceLT(dsSource, sttlist);

            System.Data.DataTable tablect = source.Tables["table1"];
            if (drv["ma_file"].ToString().Trim()== "ARCTHD7")
                UpdateDataXemLT(source);
            UpdateInDataLT(source,"table1");

            // One key per id_grp, holding the largest stt_rec, stt and id_grp of that group;
            // InsertRowCT3 continues the numbering from that stt. GroupBy reads all rows of
            // tablect when the foreach starts, so rows added by InsertRowCT3 are not grouped
            // again.
            var groups = tablect.AsEnumerable().GroupBy(lst => lst["id_grp"], (key, g) => new ac<string, int, int>(
                g.Max(x => x["stt_rec"]).ToString(),
                Convert.ToInt32(g.Max(x => x["stt"])),
                Convert.ToInt32(g.Max(x => x["id_grp"]))));

            foreach (ac<string, int, int> item in groups)
            {
                InsertRowCT3(tablect, item.stt_rec, item.id_grp, item.stt, mau_tu_in);
            }
            // The e-invoice rewrite runs after the discount rows exist, so for a reduction
            // adjustment the added rows are negated too.
            hddtLT(source, "table1");
            GridSearch.DSource = source;

            // The header table is "Table" when the set has one and "TablePH" otherwise; its filter
            // is copied from the table of the same name in dsSource.
            string nameTable = "";
            if (source.Tables.Contains("Table"))
                nameTable = "Table";
            else
                nameTable = "TablePH";

            GridSearch.DSource.Tables[nameTable].DefaultView.RowFilter = dsSource.Tables[nameTable].DefaultView.RowFilter;
            // The first visible header row takes the value of the txtctu0 box.
            GridSearch.DSource.Tables[nameTable].DefaultView[0]["so_ct_goc"] = txtctu0.Value;
            SortData(GridSearch.DSource,true);
            // The index of the last table of the set is passed along with the voucher code.
            GridSearch.InsertSubRowLT(StartUpTrans.Ma_ct, GridSearch.DSource.Tables.Count -1);
            StartUpTrans.SetPhIn(DataContext as DataTable);
        }

        /// <summary>
        /// Adds FormatsTable with one row holding StartUp.M_IP_TIEN and M_IP_TIEN_NT. A set that
        /// already has it is left alone, so calling twice on the same set adds nothing.
        /// </summary>
        public void CreateFormatMoney(DataSet ds)
        {
            if (ds.Tables.Contains("FormatsTable")) return;
            ds.Tables.Add(new DataTable("FormatsTable"));
            ds.Tables["FormatsTable"].Columns.Add(new DataColumn("M_IP_TIEN"));
            ds.Tables["FormatsTable"].Columns.Add(new DataColumn("M_IP_TIEN_NT"));
            DataRow datarow = ds.Tables["FormatsTable"].NewRow();
            datarow["M_IP_TIEN"] = StartUp.M_IP_TIEN;
            datarow["M_IP_TIEN_NT"] = StartUp.M_IP_TIEN_NT;
            ds.Tables["FormatsTable"].Rows.Add(datarow);
        }

        /// <summary>
        /// Merges each voucher's detail lines with ma_loai "90" into one line holding their summed
        /// tien2 and tien_nt2. Header rows with a blank stt_rec are skipped, as are vouchers
        /// without such lines. The new line's stt_rec0 is the voucher's largest stt_rec0 as text
        /// with "1" appended, so "3" becomes "31".
        /// </summary>
        public static void GopDong90(DataSet ds)
        {
            foreach (object item in ds.Tables["TablePH"].Rows)
            {
                string stt_rec = ((item as DataRow)["stt_rec"].ToString().Trim());
                if (string.IsNullOrEmpty(stt_rec)) continue;
                var ie = ds.Tables["TableCT"].AsEnumerable().Where(x => x["ma_loai"].ToString().Trim() == "90" && x["stt_rec"].ToString().Trim() == stt_rec);
                if (ie.Count() == 0)
                    continue;
                DataRow row = ds.Tables["TableCT"].NewRow();
                row["stt_rec"] = stt_rec;
                row["stt_rec0"] = ds.Tables["TableCT"].AsEnumerable().Where(x => x["stt_rec"].ToString().Trim() == stt_rec).Max(x => x["stt_rec0"].ToString()) + "1";
                row["ma_loai"] = "90";
                // The sums are taken before any line is removed, while ie still yields every
                // matching row.
                row["tien2"] = ie.Sum(x => ParseDecimal(x["tien2"], 0));
                row["tien_nt2"] = ie.Sum(x => ParseDecimal(x["tien_nt2"], 0));

               
                // ie is a query that runs again on each use, so the count is fixed first and the
                // current first match is removed that many times; a count taken from ie inside the
                // loop would shrink as rows go.
                int iColumn = ie.Count();
                for (int i = 0; i < iColumn; i++)
                    ds.Tables["TableCT"].Rows.Remove(ie.ElementAt(0));
                ds.Tables["TableCT"].Rows.Add(row);
            }
            ds.Tables["TableCT"].AcceptChanges();
        }

        /// <summary>
        /// Gives every detail line except those with ma_loai "90" the code "KT" when its ma_thue_i
        /// is blank or DBNull. The changes are left pending, since no AcceptChanges follows.
        /// </summary>
        public static void UpdateEmptyTaxCode(DataSet ds)
        {
            DataRowCollection row = ds.Tables["TableCT"].Rows;
            for (int i =0;i< row.Count;i++)
            {
                if(row[i]["ma_loai"].ToString().Trim() == "90")
                    continue;
                if(string.IsNullOrEmpty(row[i]["ma_thue_i"].ToString().Trim()))
                    row[i]["ma_thue_i"] = "KT";
            }
        }

        /// <summary>
        /// Renumbers detail lines per voucher into both stt and stt_rec0, on TableCT or, for
        /// continuous sets, table1, adding the stt column when missing. Lines with stt_rec0 "999"
        /// are left out and keep their values. Within a voucher the order is ordinary lines, then
        /// discount lines (stt_rec0 -1), then ma_loai "90" lines. Example: lines L1 and L2 and one
        /// discount row become 1, 2 and 3.
        /// </summary>
        private void SortData(DataSet ds,bool isviewlt)
        {
            string viewname = "TableCT";
            if (isviewlt)
                viewname = "table1";
            if (!ds.Tables[viewname].Columns.Contains("stt"))
                ds.Tables[viewname].Columns.Add(new DataColumn("stt", typeof(string)));
            // The sort key is stt_rec plus "_1", "_2" or "_3"; OrderBy is stable, so lines with
            // the same key keep their table order.
            DataRow[] rows = ds.Tables[viewname].AsEnumerable().Where(x => x["stt_rec0"].ToString().Trim() != "999").OrderBy(x =>
                {
                    string value = x["stt_rec"].ToString().Trim();
                    if (x["ma_loai"].ToString().Trim() == "90")
                        value += "_3";
                    else
                    {
                        if (x["stt_rec0"].ToString().Trim() == "-1")
                            value += "_2";
                        else
                            value += "_1";
                    }
                    return value;
                }).ToArray();
            int stt = 1;
            string stt_rec = "@";
            for (int i = 0; i < rows.Count(); i++)
            {
                bool isiChange = false;
                // Numbering restarts at 1 whenever stt_rec changes between consecutive sorted
                // rows.
                if (stt_rec != rows[i]["stt_rec"].ToString().Trim())
                {
                    stt = 1;
                    isiChange = true;
                }
                rows[i]["stt"] = stt;
                rows[i]["stt_rec0"] = stt;
                stt++;
                if (isiChange) stt_rec = rows[i]["stt_rec"].ToString().Trim();

            }
            // The view is sorted by the new numbers so the layout reads lines in that order.
            ds.Tables[viewname].DefaultView.Sort = "stt_rec0";
        }
        /// <summary>
        /// Recomputes totals and per-line tax for e-invoice printing, keeping each line's own rate.
        /// It acts only when the layout is not is_hddt, M_SD_HDDT is "1" and sd_hddt_yn of
        /// the header of ds is not "0".
        /// </summary>
        private void UpdateInDataV2(DataSet ds)
        {
            DataRowView drvMP = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;

            if (!drvMP["is_hddt"].ToString().Equals("1"))
            {
                if (StartUp.M_SD_HDDT.Equals("1") && !ds.Tables["TablePH"].DefaultView[0]["sd_hddt_yn"].ToString().Trim().Equals("0"))
                {

                    DataRowView drv = ds.Tables[0].DefaultView[0];
                    decimal t_tien_nt = 0;
                    decimal t_tien = 0;
                    // With M_IN_TIEN_HANG "1" the header keeps its own after-discount totals;
                    // otherwise it takes the sums of tien_nt2 and tien2 over the voucher's detail
                    // rows.
                    if (JalroTra.StartupBase.SysObj.GetOption("M_IN_TIEN_HANG").ToString().Trim().Equals("1"))
                    {
                        t_tien_nt = ParseDecimal(drv["t_tien_sau_ck_nt"], 0);
                        t_tien = ParseDecimal(drv["t_tien_sau_ck"], 0);
                    }
                    else
                    {
                        t_tien_nt = SumFunction(ds.Tables[1], "tien_nt2", drv["stt_rec"].ToString().Trim());
                        t_tien = SumFunction(ds.Tables[1], "tien2", drv["stt_rec"].ToString().Trim());
                    }
                    drv["t_tien_nt2"] = t_tien_nt;
                    drv["t_tien2"] = t_tien;
                    // Each visible line's tax uses its own thue_suati on the amount net of ck.
                    // Example: tien2 1000000, ck 100000 and rate 8 give thue 72000.
                    if (StartUp.M_MUTI_TAX_HDDT == "1")
                    {
                        int cntrow = ds.Tables[1].DefaultView.Count;
                        for (int i = 0; i < cntrow; i++)
                        {
                            DataRowView cit = ds.Tables[1].DefaultView[i];
                            cit["thue"] = LorlaNor.SysFunc.Round(((ParseDecimal(cit["tien2"], 0) - ParseDecimal(cit["ck"], 0)) * ParseDecimal(cit["thue_suati"], 0) / 100), StartUpTrans.M_ROUND);
                            cit["thue_nt"] = LorlaNor.SysFunc.Round(((ParseDecimal(cit["tien_nt2"], 0) - ParseDecimal(cit["ck_nt"], 0)) * ParseDecimal(cit["thue_suati"], 0) / 100), StartUpTrans.M_ROUND_NT);
                        }

                        decimal t_thue = ParseDecimal(drv["t_thue"], 0), t_thue_nt = ParseDecimal(drv["t_thue_nt"], 0);
                        decimal t_thue_sau = 0, t_thue_sau_nt = 0;
                        for (int i = 0; i < cntrow; i++)
                        {
                            t_thue_sau += ParseDecimal(ds.Tables[1].DefaultView[i]["thue"], 0);
                            t_thue_sau_nt += ParseDecimal(ds.Tables[1].DefaultView[i]["thue_nt"], 0);
                        }
                        // Rounding gaps against the header's t_thue and t_thue_nt go onto the last
                        // visible line, so the line taxes add up to the header. Example: a header
                        // of 1000 against line taxes of 333, 333 and 333 puts 334 on the last
                        // line.
                        if (t_thue != t_thue_sau || t_thue_nt != t_thue_sau_nt)
                        {
                            ds.Tables[1].DefaultView[cntrow - 1]["thue"] = ParseDecimal(ds.Tables[1].DefaultView[cntrow - 1]["thue"], 0) + (t_thue - t_thue_sau);
                            ds.Tables[1].DefaultView[cntrow - 1]["thue_nt"] = ParseDecimal(ds.Tables[1].DefaultView[cntrow - 1]["thue_nt"], 0) + (t_thue_nt - t_thue_sau_nt);
                        }

                        FrmARCTHD7.CalTax3(ds.Tables[0], ds.Tables[1]);
                        // With M_THEM_CK_HDDT "2" and sua_thue 0, every visible line's tax is
                        // recomputed on the gross tien2, ignoring ck. This also replaces the
                        // corrected last line. When the voucher's ma_nt is the base currency
                        // M_MA_NT0, thue takes the thue_nt figure. A nonzero sua_thue keeps the
                        // values computed above.
                        if (JalroTra.StartupBase.SysObj.GetOption("M_THEM_CK_HDDT").ToString().Trim() == "2")
                        {
                            int sua_thue = ParseInt(drv["sua_thue"], 0);
                            for (int i = 0; i < ds.Tables[1].DefaultView.Count; i++)
                            {
                                decimal thue_suati = JalroTra.Sys.Data.ToDec(ds.Tables[1].DefaultView[i]["thue_suati"]);
                                decimal tien_nt21 = JalroTra.Sys.Data.ToDec(ds.Tables[1].DefaultView[i]["tien_nt2"]);
                                decimal tien21 = JalroTra.Sys.Data.ToDec(ds.Tables[1].DefaultView[i]["tien2"]);
                                decimal thue_nt1 = 0, thue1 = 0;
                                if (sua_thue == 0)
                                {
                                    thue_nt1 = LorlaNor.SysFunc.Round(tien_nt21 * thue_suati / 100, StartUpTrans.M_ROUND_NT);
                                    thue1 = LorlaNor.SysFunc.Round(tien21 * thue_suati / 100, StartUpTrans.M_ROUND);
                                    if (drv["ma_nt"].ToString().Trim().Equals(JalroTra.Sys.Option.M_MA_NT0.Trim()))
                                        thue1 = thue_nt1;
                                    ds.Tables[1].DefaultView[i]["thue_nt"] = thue_nt1;
                                    ds.Tables[1].DefaultView[i]["thue"] = thue1;
                                }

                            }
                        }
                    }
                }
            }
        }
    }
    

}

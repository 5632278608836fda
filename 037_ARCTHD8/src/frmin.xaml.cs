/*
 * Builds the print, preview and PDF-export dialog for the current voucher. The constructor copies
 * StartUpTrans.DsTrans into dsSource and adds the columns and helper tables the reports read. It
 * filters dsSource to the voucher shown in DsTrans and hands it to GridSearch, where the user
 * picks a report. The preview, print, batch-print and PDF handlers prepare the visible header row
 * with hddt and InsertSubRow before calling GridSearch's V_In, V_Xem or V_XuatPdf methods. For
 * batch work they either load a multi-voucher set through LoadDsSourceInLT or swap
 * GridSearch.DSource and the DsTrans views, then restore them. The one-row table from
 * StartUpTrans.GetPhIn is the DataContext and is saved back with SetPhIn after printing or
 * previewing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Controls;
using SmVoucherLib;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using JalroTra;
using System.Data.SqlTypes;

namespace ARCTHD8
{
    /// <summary>
    /// Interaction logic for frmin.xaml
    /// </summary>
    public partial class FrmIn : Form
    {
        /// <summary>
        /// Set once in the constructor. It chooses the report group, the report filters, and how
        /// Form_Loaded sets so02.
        /// </summary>
        bool IsND51;
        /// <summary>
        /// Builds dsSource completely before Form_Loaded runs, because Form_Loaded reads
        /// dsSource.Tables[0].DefaultView[0] for stt_rec.
        /// </summary>
        public FrmIn(bool isND51)
        {
            this.InitializeComponent();
            IsND51 = isND51;
            if (isND51)
            {
                // In this mode the report group comes from ma_file of the voucher in DsTrans's
                // first visible header row, not from the command's rep_file.
                this.GridSearch.ReportGroupName = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_file"].ToString();
                // Replaces any earlier DefaultFilter, so the later checks always see a non-empty
                // filter and add to it with AND.
                this.GridSearch.DefaultFilter = "report not like 'SOCTHDA_GTGT_XKho%'";

                // For group HDA10001, when M_MUTI_TAX_HDDT is not "1", the three EI003 reports are
                // also hidden.
                if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_file"].ToString().Trim() == "HDA10001")
                {
                    if(StartUp.M_MUTI_TAX_HDDT != "1")
                    {
                        if (this.GridSearch.DefaultFilter == "")
                            this.GridSearch.DefaultFilter = " not(report = 'SOCTHDA_GTGT_EI003' OR report = 'SOCTHDA_GTGT_EI003_NT_V_PRVIEW_1' OR report = 'SOCTHDA_GTGT_EI003_VND_V_PRVIEW_1')";
                        else
                            this.GridSearch.DefaultFilter += " AND not(report = 'SOCTHDA_GTGT_EI003' OR report = 'SOCTHDA_GTGT_EI003_NT_V_PRVIEW_1' OR report = 'SOCTHDA_GTGT_EI003_VND_V_PRVIEW_1')";
                    }               
                }
                    
            }
            else
                this.GridSearch.ReportGroupName = StartUpTrans.CommandInfo["rep_file"].ToString();

            this.GridSearch.XGReport.RecordActivated += XGReport_RecordActivated;
            this.GridSearch.ReportPreviewMouseDoubleClick += GridSearch_ReportPreviewMouseDoubleClick;
            // In both modes the ARCTHD8_Nhieuts report is hidden unless M_MUTI_TAX_HDDT is "1".
            // The clause is joined with AND when a filter already exists.
            if (StartUp.M_MUTI_TAX_HDDT != "1")
            {
                if (this.GridSearch.DefaultFilter == "")
                    this.GridSearch.DefaultFilter = " report <> 'ARCTHD8_Nhieuts'";
                else
                    this.GridSearch.DefaultFilter += " AND report <> 'ARCTHD8_Nhieuts'";
            }

            // Works on a copy, so the added columns, tables and renumbering never change
            // StartUpTrans.DsTrans itself.
            dsSource = StartUpTrans.DsTrans.Copy();
            // Runs while the tables still carry their first names (Table/Table1). Both helpers
            // also accept TablePH/TableCT, so they work before or after the rename below.
            UpdateEmptyTaxCode(dsSource);
            // Merges the ma_loai "90" detail lines before CalTax, so tax is computed on the merged
            // rows.
            GopDong90(dsSource);
            FrmArcthd1.CalTax(dsSource.Tables[0], dsSource.Tables[1]);
            StartUp.GetDmnt(dsSource);
            // The columns added here get defaults, so the rows already in the copy read 1, 0 and
            // "" until the print loops overwrite them per copy.
            DataColumn dc = new DataColumn("so_lien", typeof(int));
            dc.DefaultValue = 1;
            dsSource.Tables[0].Columns.Add(dc);

            dc = new DataColumn("so_ct_goc", typeof(int));
            dc.DefaultValue = 0;
            dsSource.Tables[0].Columns.Add(dc);

            dc = new DataColumn("ban_sao", typeof(string));
            dc.DefaultValue = "";
            dsSource.Tables[0].Columns.Add(dc);

            // Detail line number filled by InsertSubRow. It is a string column, so numbers
            // assigned there are stored as text.
            dc = new DataColumn("stt", typeof(string));
            dc.DefaultValue = "";
            dsSource.Tables[1].Columns.Add(dc);

            // Narrows both views to the voucher currently shown in DsTrans. Every later
            // DefaultView[0] access on dsSource relies on this filter matching at least one row.
            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";

            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
            
            // Copies are added so each table belongs only to dsSource.
            dsSource.Tables.Add(CreateTableInfo().Copy());
            dsSource.Tables.Add(CreateTableMST(StartUp.M_MA_THUE, "TableMST_NB").Copy());
            // The buyer's tax code comes from the first visible header row, so the row filter
            // above must already be set.
            dsSource.Tables.Add(CreateTableMST(dsSource.Tables[0].DefaultView[0]["ma_so_thue"].ToString().TrimEnd(), "TableMST_NM").Copy());

            // CreateFormatMoney adds FormatsTable only once; the second call after the rename
            // returns at once because the table already exists.
            CreateFormatMoney(dsSource);

            // hddt, btnExport and the PDF export look the tables up by these names.
            dsSource.Tables[0].TableName = "TablePH";
            dsSource.Tables[1].TableName = "TableCT";
            CreateFormatMoney(dsSource);
            // Untyped column filled by hddt with the upper-cased adjustment text.
            dsSource.Tables["TablePH"].Columns.Add("command_dieu_chinh");
            this.GridSearch.DSource = dsSource;
            
            // M_LAN "V" reads the label with GetSysVar; any other language uses GetSysVar2.
            if (StartUpTrans.M_LAN.Equals("V"))
                btnExport.Content = StartupBase.SysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            else
                btnExport.Content = StartupBase.SysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
        }

        /// <summary>
        /// Working copy of DsTrans shared by every handler. Its views stay on one voucher except
        /// while BtnInLT_Click and ExportPDT_LT loop over all vouchers.
        /// </summary>
        DataSet dsSource = new DataSet();
        
        /// <summary>
        /// Prepares the detail table of a multi-voucher set before continuous preview or print, as
        /// InsertSubRow does for a single voucher. It is called by LoadDsSourceInLT on
        /// GridSearch.DSource.
        /// </summary>
        private void UpdateDataXemLT(DataSet ds)
        {
            // DataSet name lookup ignores case when only one table matches, so "table1" finds a
            // table named Table1.
            DataTable st_src_most_used = ds.Tables["table1"];

            foreach (DataRow dataRow in st_src_most_used.Rows)
            {
                // Every row gets the after-discount totals copied from t_tien_nt2/t_tien2 before
                // CalTax2 runs on the whole table.
                dataRow["t_tien_sau_ck_nt"] = dataRow["t_tien_nt2"];
                dataRow["t_tien_sau_ck"] = dataRow["t_tien2"];
                dataRow["so_seri"] = dataRow["so_seri"];
            }

            FrmArcthd1.CalTax2(st_src_most_used);
        }

        /// <summary>
        /// Splits a tax code into one-character columns m1, m2 and so on, for boxed layouts, and
        /// returns a single row holding those defaults.
        /// </summary>
        public static DataTable CreateTableMST(string ma_so_thue, string tablename)
        {
            DataTable thirdTable = new DataTable();
            thirdTable.TableName = tablename;
            int lengthMST = ma_so_thue.Length;
            int counter = -1;
            DataColumn thirdColumn = null;


            // Example: "ABC" gives m1="A", m2="B", m3="C". counter ends at 3, so the loop below
            // adds m4 to m14 as empty strings.
            for (counter = 0; counter < lengthMST; counter++)
            {
                thirdColumn = new DataColumn("m" + (counter + 1).ToString(), Type.GetType("System.String"));
                thirdColumn.DefaultValue = ma_so_thue.Substring(counter, 1);
                thirdTable.Columns.Add(thirdColumn);
            }
            // Pads up to m14 only. A code of 14 or more characters gets no padding and one column
            // per character, so longer codes produce more than 14 columns.
            while (counter < 14)
            {
                thirdColumn = new DataColumn("m" + (counter + 1).ToString(), Type.GetType("System.String"));
                thirdColumn.DefaultValue = "";
                thirdTable.Columns.Add(thirdColumn);

                counter++;
            }

            // The row is created after all columns exist, so it picks up every DefaultValue set
            // above.
            DataRow myRow3;
            myRow3 = thirdTable.NewRow();
            thirdTable.Rows.Add(myRow3);
            return thirdTable;
        }

        /// <summary>
        /// Returns a one-row TableInfo with the company name from system variable M_Ten_CTY and the
        /// phone from StartUp.M_PHONE, both set as column defaults.
        /// </summary>
        private DataTable CreateTableInfo()
        {
            DataTable firstTable = new DataTable();
            firstTable.TableName = "TableInfo";
            DataColumn firstColumn = new DataColumn("M_Ten_CTY", Type.GetType("System.String"));
            firstColumn.DefaultValue = StartupBase.SysObj.GetSysVar("M_Ten_CTY").ToString();
            firstTable.Columns.Add(firstColumn);

            //add phone from M_PHONE
            firstColumn = new DataColumn("M_PHONE", Type.GetType("System.String"));
            firstColumn.DefaultValue = StartUp.M_PHONE;
            firstTable.Columns.Add(firstColumn);

            DataRow myRow;
            myRow = firstTable.NewRow();
            firstTable.Rows.Add(myRow);
            return firstTable;
        }

        /// <summary>
        /// Sets up the form after the constructor. It hides the payment-method box and collapses
        /// the continuous-preview button when option M_VIEW_LT is "0". It then binds the PhIn row
        /// that the print handlers save back.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            tblHt_tt.Visibility = Visibility.Collapsed;
            txtHt_tt.Visibility = Visibility.Collapsed;
            txtHt_tt.Text = FrmArcthd1.hinhthuc_tt;
            // With M_VIEW_LT "0", the window shrinks by the button's width plus 12. The button's
            // grid column is set to zero width and the button leaves the tab order.
            string view_lt = Sys.Option["M_VIEW_LT"].ToString().Trim();
            if (view_lt.Equals("0"))
            {
                Width = Width - BtnXemLT.Width - 12;
                Grid parent = BtnXemLT.Parent as Grid;
                int column = Grid.GetColumn(BtnXemLT);
                parent.ColumnDefinitions[column].Width = new GridLength(0);
                BtnXemLT.IsTabStop = false;
            }
            // When PhIn has no row for this voucher, a new one is made with so01 0 and so02 from
            // the voucher type's so_lien, or 1 when that is DBNull.
            DataTable dt = StartUpTrans.GetPhIn();
            if (dt.Rows.Count == 0)
            {
                DataRow newpin = dt.NewRow();
                newpin["ma_ct"] = StartUpTrans.Ma_ct;
                newpin["stt_rec"] = dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                newpin["so01"] = 0;
                // DBNull.Value is compared by reference; DBNull is a singleton, so this test
                // detects a null so_lien.
                newpin["so02"] = StartUpTrans.DmctInfo["so_lien"] == DBNull.Value ? 1 : StartUpTrans.DmctInfo["so_lien"];
                newpin["ht_tt"] = FrmArcthd1.hinhthuc_tt;
                dt.Rows.Add(newpin);
            }
            // Also true right after the insert above, so a new row's so02 is set again here.
            if (dt.Rows.Count == 1)
            {
                // so02 takes the voucher's so_lien_hd in ND51 mode, unless qsResult's from_dmqs is
                // "1". Otherwise it takes so_lien from DmctInfo.
                DataRow pinrow = dt.Rows[0];
                //kiem tra hoa don nd 51
                if (IsND51 && !StartUp.qsResult["from_dmqs"].ToString().Equals("1"))
                {
                    pinrow["so02"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"].ToString().Trim();
                }
                else
                {
                    pinrow["so02"] = StartUpTrans.DmctInfo["so_lien"];
                }

                // The payment method is always taken from FrmArcthd1.hinhthuc_tt. DataContext is
                // set below, and every SetPhIn call saves this table.
                pinrow["ht_tt"] = FrmArcthd1.hinhthuc_tt;
            }
            // Set DataContext
            this.DataContext = dt;
            txtctu0.Focus();
        }

        /// <summary>
        /// Runs when the user picks a report. Group and header records are ignored. Otherwise it
        /// enables continuous preview and sets the copy-count box for the chosen report.
        /// </summary>
        private void XGReport_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            if (this.GridSearch.XGReport.ActiveRecord == null || this.GridSearch.XGReport.ActiveRecord.RecordType != RecordType.DataRecord)
                return;

            DataRowView rowView = (this.GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            // is_rptlt must parse to exactly 1. Any other value, text included, disables the
            // button.
            BtnXemLT.IsEnabled = ToInt(rowView["is_rptlt"], 0) == 1;

            // For reports with nd51 "1", unless from_dmqs is "1", the copy count is fixed to the
            // voucher's so_lien_hd and made read-only. Otherwise it shows DmctInfo's so_lien and
            // stays editable.
            string chungthu = rowView["nd51"].ToString();
            if (chungthu == "1" && !StartUp.qsResult["from_dmqs"].ToString().Equals("1"))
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

        /// <summary>
        /// Parses the trimmed text of value. Used only for is_rptlt.
        /// </summary>
        private int ToInt(object value, int defaultvalue)
        {
            int iResult = defaultvalue;
            int.TryParse(value.ToString().Trim(), out iResult);
            return iResult;
        }

        private void Form_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Prints the chosen report. Continuous-print mode hands the current voucher to
        /// LoadDsSourceInLT and prints once. Otherwise it prints one call per copy, setting so_lien
        /// and the BẢN SAO mark each time, then records the print count for nd51 reports.
        /// </summary>
        private void BtnIn_Click(object sender, RoutedEventArgs e)
        {
            if (this.GridSearch.XGReport.ActiveRecord == null)
                return;
            // stt_rec of the voucher shown in DsTrans is the voucher printed here.
            string sttlist = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            // Continuous mode skips hddt, the copy loop and the print-count update.
            if (GridSearch.IsSelectedInlt)
            {
                LoadDsSourceInLT(sttlist);
                this.GridSearch.V_In(1);
                this.Close();
            }
            else
            {
                // hddt runs first so the header row shows the electronic-invoice number, series
                // and template before any copy is printed.
                hddt();
                // With an empty copy count nothing prints, but the form still closes below.
                if (txtlien.Value != null)
                {
                    //kiem tra bao mat
                    DataRowView rowView = (this.GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                    string tumautuin = rowView["mau_tu_in"].ToString();
                    string chungthu = rowView["nd51"].ToString();
                    // A report with mau_tu_in "1" and nd51 "1" on a voucher whose GetSl_in is not
                    // "0" asks for a login first. If the login fails, the form stays open and
                    // nothing prints.
                    if (tumautuin == "1" && chungthu == "1" && !StartUpTrans.GetSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToString().Equals("0"))
                    {
                        FrmLogin formlogin = new FrmLogin();
                        formlogin.ShowDialog();
                        if (!formlogin.IsLogined)
                            return;
                    }

                    // These values are overwritten for each copy inside the loop. They are set
                    // here so the header is filled even when the loop runs zero times.
                    dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                    dsSource.Tables[0].DefaultView[0]["so_lien"] = Convert.ToInt16(txtlien.Text);
                    dsSource.Tables[0].DefaultView[0]["ht_tt"] = txtHt_tt.Text;


                    // liencurr counts copies from 1. soliendinhdanh falls back to 0 when
                    // so_lien_hd does not parse. soliencandoi is DmctInfo's so_lien_xac_minh, 0
                    // when it does not parse.
                    int liencurr = 1;
                    int soliendinhdanh = 0;
                    int soliencurr = Convert.ToInt32(StartUpTrans.GetSo_lien(this.GridSearch.XGReport.ActiveRecord as DataRecord, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()));
                    int.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString(), out soliendinhdanh);
                    int soliencandoi = 0;
                    int.TryParse(StartUpTrans.DmctInfo["so_lien_xac_minh"].ToString(), out soliencandoi);
                    if (soliencurr > soliendinhdanh)
                        dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";

                    // A voucher whose sl_in is already 1 or more starts marked BẢN SAO. The loop
                    // test "trangthai < 1" keeps the mark on every copy.
                    int trangthai = Convert.ToInt16(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"]);
                    if (trangthai >= 1)
                        dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";

                    // Calls per copy-count unit: ceiling of the entered count over the report's
                    // so_lien cell. Example: entered 3 with cell 2 gives ceil(1.5) = 2 print
                    // calls.
                    int num_of_copies = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((this.GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));
                    if (((this.GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["nd51"].ToString() != "1")
                        soliendinhdanh = num_of_copies;
                    while (liencurr <= num_of_copies)
                    {
                        // Example: soliencurr 1, soliendinhdanh 3, trangthai 0. Copy 1 gets BẢN
                        // SAO, copies 2 and 3 get "". A 4th copy fails liencurr <= soliendinhdanh
                        // and gets BẢN SAO.
                        if (soliencurr <= soliendinhdanh)
                        {
                            if (liencurr > soliencurr && liencurr <= soliendinhdanh && trangthai < 1)
                                dsSource.Tables[0].DefaultView[0]["ban_sao"] = "";
                            else
                                dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                        }
                        // so_lien cycles 1..soliendinhdanh. With soliendinhdanh 3, copies 1, 2, 3,
                        // 4 get 1, 2, 3, 1. A copy whose number divides evenly gets soliendinhdanh
                        // itself, and 0 stays 0 so the modulo never divides by zero.
                        dsSource.Tables[0].DefaultView[0]["so_lien"] = (soliendinhdanh == 0 || liencurr % soliendinhdanh == 0) ? soliendinhdanh : (liencurr % soliendinhdanh);
                        dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                        dsSource.Tables[0].DefaultView[0]["ht_tt"] = txtHt_tt.Text;
                        InsertSubRow();
                        // The second argument is true only for copies numbered up to
                        // so_lien_xac_minh that carry no BẢN SAO mark.
                        this.GridSearch.V_In(1, soliencandoi >= liencurr && string.IsNullOrEmpty(dsSource.Tables[0].DefaultView[0]["ban_sao"].ToString()));
                        liencurr++;
                    }

                    // PrintSuccess is read once after the loop. When it is true for an nd51
                    // report, the stored print count is updated with the entered count, and
                    // DsTrans's sl_in is refreshed from GetSl_in.
                    if (((this.GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["nd51"].ToString() == "1" && this.GridSearch.PrintSuccess)
                    {
                        StartUpTrans.UpdateSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString(),
                            ((this.GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["id"].ToString(),
                            txtlien.Text);
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"] = StartUpTrans.GetSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToString();
                    }

                    // Saves the PhIn row bound to the form, in the single-voucher path.
                    StartUpTrans.SetPhIn(this.DataContext as DataTable);
                }
                this.Close();
            }

        }

        /// <summary>
        /// Finishes the visible header and detail rows just before each preview or print. It copies
        /// the after-discount totals, numbers the detail lines, and lets GridSearch add its
        /// sub-rows.
        /// </summary>
        private void InsertSubRow()
        {
            // Uses t_tien_nt2/t_tien2 as the after-discount totals, as UpdateDataXemLT does for
            // the multi-voucher set.
            dsSource.Tables[0].DefaultView[0]["t_tien_sau_ck_nt"] = dsSource.Tables[0].DefaultView[0]["t_tien_nt2"];
            dsSource.Tables[0].DefaultView[0]["t_tien_sau_ck"] = dsSource.Tables[0].DefaultView[0]["t_tien2"];
            dsSource.Tables[0].DefaultView[0]["so_seri"] = dsSource.Tables[0].DefaultView[0]["so_seri"];

            int template_grid_row_index = 1;
            // Pre-numbering runs only for nd51 reports and only while no visible detail line has
            // stt set. Once numbered, repeated calls skip it.
            if (dsSource.Tables[1].DefaultView.ToTable().Select("stt <> ''").Count() == 0 && ((this.GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["nd51"].ToString() == "1")
            {
                template_grid_row_index = 1;

                foreach (DataRowView item in dsSource.Tables[1].DefaultView)
                {
                    item["stt"] = template_grid_row_index;
                    template_grid_row_index++;
                }
            }

            // GridSearch may add rows to the detail table, so the numbering below runs after it
            // and covers any new rows.
            GridSearch.InsertSubRow(StartUpTrans.Ma_ct, 1);
            template_grid_row_index = 1;
            // Walks the detail view in stt_rec0 order, giving 1, 2, 3 and so on.
            foreach (DataRowView item in dsSource.Tables[1].DefaultView)
            {
                // A row with stt_rec0 "999" gets no number but still advances the counter. In
                // order 001, 999, 002 the numbers are 1, empty, 3.
                if (item["stt_rec0"].ToString() == "999")
                    item["stt"] = DBNull.Value;
                else
                    item["stt"] = template_grid_row_index;

                template_grid_row_index++;
            }
        }


        /// <summary>
        /// Prints every voucher in DsTrans, one call per voucher per copy round. It first refuses
        /// when any voucher has an electronic-invoice state or when the report is a self-printed
        /// template under IsQLHD. It then updates print counts and puts all views back on
        /// FrmArcthd1.iRow.
        /// </summary>
        private void BtnInLT_Click(object sender, RoutedEventArgs e)
        {
            if (this.GridSearch.XGReport.ActiveRecord == null)
                return;
            DataRowView rowView = (this.GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            string chungthu = rowView["nd51"].ToString();
            string tumautuin = rowView["mau_tu_in"].ToString();

            bool condition = false;
            // Starts at row 1, so row 0 of the header table is never checked here or printed in
            // the loops below.
            for (int i = 1; i < dsSource.Tables[0].Rows.Count; i++)
            {
                if (!dsSource.Tables[0].Rows[i]["tinh_trang_hddt"].ToString().Equals("0"))
                {
                    condition = true;
                    break;
                }
            }
            // Either block shows a message and returns before anything prints.
            if (condition)
            {
                ExMessageBox.Show(396, "Có chứng từ thuộc hóa đơn điện tử, không in liên tục được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else if (StartUp.IsQLHD && tumautuin == "1")
            {
                ExMessageBox.Show(470, "Có chứng từ thuộc mẫu hóa đơn tự in, không in liên tục được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // With M_IN_HOI_CK equal to 1, a "No" answer, which is the default, cancels the batch.
            if (SmVoucherLib.StartUpTrans.M_IN_HOI_CK == 1)
            {
                if (ExMessageBox.Show(940, "Có chắc chắn in tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    return;
                }
            }
            // Continuous mode passes the whole list from StartUp.GetSttList to one print call and
            // skips the per-voucher loop.
            if (GridSearch.IsSelectedInlt)
            {
                LoadDsSourceInLT(StartUp.GetSttList(SmVoucherLib.StartUpTrans.DsTrans));
                this.GridSearch.V_In(1);
                this.Close();
            }

            else if (txtlien.Value != null)
            {
                // Tested only against the voucher shown in DsTrans. After a reprint is confirmed
                // and the login succeeds, that header row is marked BẢN SAO.
                if (tumautuin == "1" && chungthu == "1" && !StartUpTrans.GetSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToString().Equals("0"))
                {
                    if (ExMessageBox.Show(480, "Hóa đơn đã được in, có muốn in lại hay không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        return;

                    FrmLogin formlogin = new FrmLogin();
                    formlogin.ShowDialog();
                    if (!formlogin.IsLogined)
                        return;
                    // The mark is set on the view row at this moment. The loop below filters to
                    // each voucher in turn and resets ban_sao for each one.
                    dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                }


                // Saved so the views can be put back on this voucher after the loop moves the
                // filters.
                int iRowIndex = FrmArcthd1.iRow;
                int liencurrr = 1;
                // One entry per header row from index 1, filled on the first copy round. Entry i-1
                // belongs to row i.
                List<int> soliencurrList = new List<int>();

                int soliencand = 0;
                int.TryParse(StartUpTrans.DmctInfo["so_lien_xac_minh"].ToString(), out soliencand);
                // Row indexes whose first-round print reported PrintSuccess. Only these rows get
                // their print count updated afterwards.
                List<int> inDuocList = new List<int>();

                // Computed once from the selected report and used for every voucher. Example:
                // entered 2 with cell 1 gives 2 rounds.
                int num_of_copies = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((this.GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));
                while (liencurrr <= num_of_copies)
                {
                    // The count comes from DsTrans while rows are read from dsSource. dsSource's
                    // header table is a copy of it, so the indexes match.
                    for (int i = 1; i < StartUpTrans.DsTrans.Tables[0].Rows.Count; i++)
                    {
                        string stt_rec = dsSource.Tables[0].Rows[i]["stt_rec"].ToString();
                        dsSource.Tables[0].DefaultView.RowFilter = "stt_rec = '" + stt_rec + "'";
                        dsSource.Tables[1].DefaultView.RowFilter = "stt_rec = '" + stt_rec + "'";
                        dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
                        // Added before the status test, so skipped vouchers still take a slot and
                        // soliencurrList[i - 1] stays aligned.
                        if (liencurrr == 1)
                        {
                            soliencurrList.Add(Convert.ToInt32(StartUpTrans.GetSo_lien(this.GridSearch.XGReport.ActiveRecord as DataRecord, dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString())));
                        }
                        // Vouchers with status "3" are not printed in any round.
                        if (dsSource.Tables[0].DefaultView[0]["status"].ToString() != "3")
                        {
                            // Taken from the first round for this voucher; later rounds reuse it.
                            int soliencurr = soliencurrList[i - 1];
                            int soliendinhdanh = 0;
                            int.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString(), out soliendinhdanh);

                            // As in BtnIn_Click, non-nd51 reports count copies up to the number of
                            // rounds.
                            if (((this.GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["nd51"].ToString() != "1")
                                soliendinhdanh = num_of_copies;

                            int trangthai = Convert.ToInt16(StartUpTrans.DsTrans.Tables[0].Rows[i]["sl_in"]);
                            if (trangthai >= 1)
                                dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";

                            // Example: soliencurr 1, soliendinhdanh 2, trangthai 0. Round 1 is BẢN
                            // SAO and round 2 is "". Any voucher with sl_in 1 or more is BẢN SAO
                            // in every round.
                            if (soliencurr > soliendinhdanh)
                                dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                            else
                            {
                                // Unlike BtnIn_Click, the mark is cleared or set in every branch,
                                // so a mark left by an earlier voucher does not carry over.
                                if (liencurrr <= soliencurr || liencurrr > soliendinhdanh || trangthai >= 1)
                                    dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                                else
                                    dsSource.Tables[0].DefaultView[0]["ban_sao"] = "";
                            }
                            // Same cycle as in BtnIn_Click: round r prints so_lien r modulo
                            // soliendinhdanh, with soliendinhdanh on exact multiples or when it is
                            // 0.
                            dsSource.Tables[0].DefaultView[0]["so_lien"] = (soliendinhdanh == 0 || liencurrr % soliendinhdanh == 0) ? soliendinhdanh : (liencurrr % soliendinhdanh);
                            dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                            dsSource.Tables[0].DefaultView[0]["ht_tt"] = txtHt_tt.Text;
                            InsertSubRow();
                            this.GridSearch.V_In(1, soliencand >= liencurrr && string.IsNullOrEmpty(dsSource.Tables[0].DefaultView[0]["ban_sao"].ToString()));
                            // Only the first round decides whether a voucher counts as printed.
                            if (liencurrr == 1 && this.GridSearch.PrintSuccess)
                                inDuocList.Add(i);
                            // Self-printed templates update the stored count right after a
                            // successful first round, once per voucher.
                            if (tumautuin == "1")
                            {
                                if (liencurrr == 1)
                                {
                                    if (this.GridSearch.PrintSuccess)
                                    {
                                        StartUpTrans.UpdateSl_in(dsSource.Tables[0].Rows[i]["stt_rec"].ToString(),
                                      ((this.GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["id"].ToString(),
                                      txtlien.Text);
                                    }
                                }
                            }
                        }
                    }

                    liencurrr++;
                }
                // Runs after all rounds. It refreshes sl_in in DsTrans for successful self-printed
                // vouchers. For template "2" on nd51 reports, it records the print count only for
                // vouchers with sd_hddt_yn "1".
                for (int i = 1; i < dsSource.Tables[0].Rows.Count; i++)
                {
                    if (tumautuin == "1" && inDuocList.Contains(i))
                        StartUpTrans.DsTrans.Tables[0].Rows[i]["sl_in"] = StartUpTrans.GetSl_in(dsSource.Tables[0].Rows[i]["stt_rec"].ToString()).ToString();
                    if (chungthu == "1" && dsSource.Tables[0].Rows[i]["sd_hddt_yn"].ToString().Trim().Equals("1"))
                    {
                        string stt_rec = dsSource.Tables[0].Rows[i]["stt_rec"].ToString();
                        // The id comes from rowView, the report record captured before the loop.
                        if (tumautuin == "2" && inDuocList.Contains(i))
                        {
                            StartUpTrans.UpdateSl_in(stt_rec,
                                rowView["id"].ToString(),
                                txtlien.Text);
                            StartUpTrans.DsTrans.Tables[0].Rows[i]["sl_in"] = StartUpTrans.GetSl_in(stt_rec);
                        }
                    }
                }
                // Saved once after the batch, not per voucher.
                StartUpTrans.SetPhIn(this.DataContext as DataTable);

                // Puts the DsTrans views, and dsSource's after them, back on the voucher at
                // FrmArcthd1.iRow.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRowIndex]["stt_rec"].ToString() + "'";

                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRowIndex]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
                dsSource.Tables[0].DefaultView.RowFilter = StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter;
                dsSource.Tables[1].DefaultView.RowFilter = StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter;
            }

        }
        /// <summary>
        /// Double-clicking a report in the grid runs the same preview as the preview button.
        /// </summary>
        void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            BtnXem_Click(sender, e);
        }

        /// <summary>
        /// Previews the chosen report. In continuous mode the current voucher goes through
        /// LoadDsSourceInLT. Otherwise the header row is prepared as for printing and the payment
        /// method is saved.
        /// </summary>
        private void BtnXem_Click(object sender, RoutedEventArgs e)
        {
            if (this.GridSearch.XGReport.ActiveRecord == null)
                return;

            // hddt runs in both modes but edits dsSource only. In continuous mode
            // GridSearch.DSource is then replaced by the set LoadDsSourceInLT builds from
            // dsSource.
            hddt();
            string sttlist = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            if (GridSearch.IsSelectedInlt)
            {
                LoadDsSourceInLT(sttlist);
                this.GridSearch.V_Xem();
            }
            else
            {
                // Any stored print count other than "0" marks the preview BẢN SAO and copies the
                // count back into DsTrans's sl_in.
                string trangthai = StartUpTrans.GetSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToString();
                if (!trangthai.Equals("0"))
                {
                    dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"] = trangthai;
                }
                dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                dsSource.Tables[0].DefaultView[0]["ht_tt"] = txtHt_tt.Text;
                // InsertSubRow must run before V_Xem so the preview shows the totals and line
                // numbers.
                InsertSubRow();
                this.GridSearch.V_Xem();
                // Saves the PhIn row, then ht_tt writes the payment method straight to the phin
                // table.
                StartUpTrans.SetPhIn(this.DataContext as DataTable);
                ht_tt();
            }
        }

        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// When focus has left the control and the box is empty, it is set to 0 so later code reads
        /// a number.
        /// </summary>
        private void txtctu0_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtctu0.IsFocusWithin)
            {
                if (Convert.ToString(txtctu0.Value) == "")
                    txtctu0.Value = 0;

            }
        }

        /// <summary>
        /// Same rule as txtctu0: an empty copy count becomes 0 once focus leaves.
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
        /// Exports the visible voucher to PDF with a signature-based file name. Nothing happens
        /// unless dsSource's header view shows exactly one row.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (dsSource.Tables[0].DefaultView.Count == 1)
            {
                // The name is built from the visible dsSource header row before continuous mode
                // replaces GridSearch.DSource.
                string header_of_the_result = StartUpTrans.GetFileNameExportWithSignature(dsSource.Tables[0].DefaultView[0]);
                IntPtr intPtr = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                string sttlist = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                if (GridSearch.IsSelectedInlt)
                    LoadDsSourceInLT(sttlist);


                GridSearch.V_XuatPdf(header_of_the_result, intPtr);
            }
        }

        /// <summary>
        /// Moves the caret to the start before focus leaves, so the start of a long payment text
        /// stays in view.
        /// </summary>
        private void txtHt_tt_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            txtHt_tt.SelectionStart = 0;
        }

        /// <summary>
        /// Keeps the header row's ht_tt in step with the box. The print and preview handlers also
        /// copy it before each output.
        /// </summary>
        private void txtHt_tt_LostFocus(object sender, RoutedEventArgs e)
        {
            dsSource.Tables[0].DefaultView[0]["ht_tt"] = txtHt_tt.Text;
        }

        /// <summary>
        /// For reports not flagged is_hddt, while M_SD_HDDT is not "0" and the voucher's sd_hddt_yn
        /// is not "0", it puts the electronic-invoice number, series and template into the printed
        /// fields. It may also fill command_dieu_chinh.
        /// </summary>
        private void hddt()
        {
            DataRowView rowView = (this.GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            if (!rowView["is_hddt"].ToString().Equals("1")
                && !StartUp.M_SD_HDDT.Equals("0")
                && !dsSource.Tables["TablePH"].DefaultView[0]["sd_hddt_yn"].ToString().Trim().Equals("0"))
            {
                // Each field is replaced only when its electronic-invoice counterpart is
                // non-blank, so blank values keep the originals.
                if (dsSource.Tables["TablePH"].DefaultView[0]["so_seri_hddt"].ToString().Trim() != String.Empty)
                    dsSource.Tables["TablePH"].DefaultView[0]["so_seri"] = dsSource.Tables["TablePH"].DefaultView[0]["so_seri_hddt"].ToString();
                if (dsSource.Tables["TablePH"].DefaultView[0]["so_ct_hddt"].ToString().Trim() != String.Empty)
                    dsSource.Tables["TablePH"].DefaultView[0]["so_ct"] = dsSource.Tables["TablePH"].DefaultView[0]["so_ct_hddt"].ToString();
                if (dsSource.Tables["TablePH"].DefaultView[0]["mau_hddt"].ToString().Trim() != String.Empty)
                    dsSource.Tables["TablePH"].DefaultView[0]["mau_hd"] = dsSource.Tables["TablePH"].DefaultView[0]["mau_hddt"].ToString();

                // Reads the first visible detail line, so a voucher with no visible detail rows
                // cannot pass this point.
                string stt_rec_hdb = dsSource.Tables["TableCT"].DefaultView[0]["stt_rec_hdb"].ToString();
                if (stt_rec_hdb != String.Empty)
                {
                    // The referenced invoice's number, template, series and ngay_ct come from the
                    // first row of the table StartUp.getInforHddt returns.
                    DataTable hdbcu = StartUp.getInforHddt(stt_rec_hdb);
                    string ma_hddt = hdbcu.DefaultView[0]["so_ct_hddt"].ToString().Trim();
                    string kyhieu_hddt = hdbcu.DefaultView[0]["mau_hddt"].ToString().Trim();
                    string so_seri_hddt = hdbcu.DefaultView[0]["so_seri_hddt"].ToString().Trim();
                    // DateTime.Parse uses the current culture, so ngay_ct must be text that
                    // culture can read.
                    DateTime ngay_hddt = DateTime.Parse(hdbcu.DefaultView[0]["ngay_ct"].ToString());

                    // Day and month are padded to two digits and the year to four, so day 5 prints
                    // as "05".
                    string strdc = "Điều chỉnh giảm cho hóa đơn số " + ma_hddt + ", Mẫu " + kyhieu_hddt + ", Ký hiệu: " + so_seri_hddt + ", Ngày " + ngay_hddt.Day.ToString("00") + " Tháng " + ngay_hddt.Month.ToString("00") + " Năm " + ngay_hddt.Year.ToString("0000");
                    // The text is stored upper-cased only when tinh_trang_hddt is "2". Otherwise
                    // command_dieu_chinh keeps its earlier value.
                    if (!dsSource.Tables["TablePH"].DefaultView[0]["sd_hddt_yn"].ToString().Trim().Equals("0")
                        && dsSource.Tables["TablePH"].DefaultView[0]["tinh_trang_hddt"].ToString().Trim().Equals("2"))
                    {
                        dsSource.Tables["TablePH"].DefaultView[0]["command_dieu_chinh"] = strdc.ToUpper();
                    }
                }
                // Commits every edit in TablePH, so these rows no longer read as modified.
                dsSource.Tables["TablePH"].AcceptChanges();
            }

        }

        /// <summary>
        /// Stores the payment method for the voucher shown in DsTrans with a parameterised update
        /// on phin, run through Sql.ExcuteNonQuery.
        /// </summary>
        private void ht_tt()
        {
            SqlCommand myCmd = new SqlCommand("update phin set ht_tt= @ht_tt where stt_rec=@stt_rec");

            myCmd.Parameters.Add("@ht_tt", SqlDbType.NVarChar).Value = txtHt_tt.Text;
            myCmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            Sql.ExcuteNonQuery(myCmd);
        }

        private void btnPDF_lt_Click(object sender, RoutedEventArgs e)
        {
            ExportPDT_LT();
        }

        /// <summary>
        /// Builds "yyyyMMdd_ma_qs_so_ct" from ngay_ct and the trimmed codes, then passes it through
        /// DeleteSpecialCharacter. ngay_ct must convert to a date.
        /// </summary>
        public string GetFilePDFName(DataRow dr)
        {
            string filename = "";
            // Example: ngay_ct in day 3 of month 7 becomes a name starting with the year then
            // "0703", followed by "_" and the codes.
            filename = string.Format("{0}_{1}_{2}", Convert.ToDateTime(dr["ngay_ct"]).ToString("yyyyMMdd"), dr["ma_qs"].ToString().Trim(), dr["so_ct"].ToString().Trim());
            return LorlaNor.SysFunc.DeleteSpecialCharacter(StartupBase.SysObj, filename);
        }

        /// <summary>
        /// Exports each voucher of DsTrans to its own PDF in a folder the user picks. Each voucher
        /// gets a temporary DataSet set as GridSearch.DSource, or a continuous set from
        /// LoadDsSourceInLT. dsSource's views and DSource are put back afterwards, and the user may
        /// then open the folder.
        /// </summary>
        public void ExportPDT_LT()
        {
            bool condition = false;
            string basePath = "";
            if (this.GridSearch.XGReport.ActiveRecord == null)
                return;
            DataRowView rowView = (this.GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            string tumautuin = rowView["mau_tu_in"].ToString();

            bool trang_thai_hddt = false;
            // Starts at row 1, as in the batch print. An electronic-invoice state on any voucher
            // only triggers the login for self-printed nd51 reports; it does not block the export.
            for (int i = 1; i < dsSource.Tables[0].Rows.Count; i++)
            {
                if (!dsSource.Tables[0].Rows[i]["tinh_trang_hddt"].ToString().Equals("0"))
                {
                    trang_thai_hddt = true;
                    break;
                }
            }
            if (trang_thai_hddt)
            {
                string chungthu = rowView["nd51"].ToString();
                if (tumautuin == "1" && chungthu == "1")
                {
                    FrmLogin formlogin = new FrmLogin();
                    formlogin.ShowDialog();
                    if (!formlogin.IsLogined)
                        return;
                }
            }
            // Under IsQLHD, self-printed templates are refused after any login, with a message.
            if (StartUp.IsQLHD && tumautuin == "1")
            {
                ExMessageBox.Show(3952, "Có chứng từ thuộc mẫu hóa đơn tự in, không xuất PDF liên tục được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }


            // Batch export goes ahead only when the user confirms (asked only when option
            // M_IN_HOI_CK is "1") and a folder is picked. Otherwise nothing is exported and the
            // open-folder question is not asked.
            bool hoi_ck = StartupBase.SysObj.GetOption("M_IN_HOI_CK").ToString() == "1";
            {
                if (!hoi_ck || ExMessageBox.Show(4002, "Có chắc chắn xuất PDF tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    using (System.Windows.Forms.FolderBrowserDialog fbDialog = new System.Windows.Forms.FolderBrowserDialog())
                    {
                        System.Windows.Forms.DialogResult result = fbDialog.ShowDialog();

                        if (result == System.Windows.Forms.DialogResult.OK)
                        {
                            basePath = fbDialog.SelectedPath;
                            // The row count comes from DsTrans while rows come from dsSource; the
                            // copy keeps the indexes aligned.
                            for (int i = 1; i < StartUpTrans.DsTrans.Tables[0].Rows.Count; i++)
                            {
                                // Skips vouchers with status "3". It also skips those with
                                // sd_hddt_yn not "0" whose ma_dvcs differs from the first row of
                                // DmdvcsInfo.
                                if (dsSource.Tables[0].Rows[i]["status"].ToString() == "3"
                                    || (!dsSource.Tables[0].Rows[i]["sd_hddt_yn"].ToString().Equals("0") &&
                                        !StartupBase.SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString().Trim().Equals(dsSource.Tables[0].Rows[i]["ma_dvcs"].ToString().Trim())))
                                    continue;
                                string stt_rec = dsSource.Tables[0].Rows[i]["stt_rec"].ToString();

                                string filename = GetFilePDFName(dsSource.Tables[0].Rows[i]);

                                // Continuous mode exports a set built for this one stt_rec. The
                                // table-by-table build below is skipped.
                                if (GridSearch.IsSelectedInlt)
                                {
                                    LoadDsSourceInLT(stt_rec);
                                    this.GridSearch.V_XuatPdf_LT(basePath, filename, new System.Windows.Interop.WindowInteropHelper(this).Handle);
                                }
                                else
                                {
                                    // The temporary set holds just this voucher: one header row,
                                    // its detail lines, and the same helper tables the constructor
                                    // adds to dsSource.
                                    DataSet dsTemp = new DataSet();
                                    DataTable table = dsSource.Tables[0].Clone();
                                    DataRow dr1 = dsSource.Tables[0].Rows[i];
                                    // ItemArray copies the values into a new row of the cloned
                                    // table. The header rows of dsSource are not moved.
                                    table.Rows.Add(dr1.ItemArray);
                                    table.TableName = "TablePH";
                                    // dv is dsSource's own detail view, so this filter stays on
                                    // dsSource until the export ends. ToTable makes a separate table, so the
                                    // stt renumbering below leaves dsSource alone.
                                    DataView dv = dsSource.Tables[1].DefaultView;
                                    dv.RowFilter = "stt_rec= '" + stt_rec + "'";

                                    // ToTable copies only the rows that pass the filter, in the
                                    // view's current order.
                                    DataTable t1 = dv.ToTable();
                                    DataTable tableCT = t1;
                                    tableCT.TableName = "TableCT";

                                    table.DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

                                    tableCT.DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                                    tableCT.DefaultView.Sort = "stt_rec0";

                                    dsTemp.Tables.Add(table);

                                    // Renumbers the detail copy 1..n in row order; the "999" rule
                                    // of InsertSubRow is not applied here.
                                    for (int j = 0; j < tableCT.Rows.Count; j++)
                                    {
                                        if (tableCT.Columns.Contains("stt"))
                                        {
                                            tableCT.Rows[j]["stt"] = j + 1;
                                        }
                                    }
                                    tableCT.AcceptChanges();

                                    dsTemp.Tables.Add(tableCT);
                                    // GetDmnt runs on the header and detail tables before the
                                    // info, tax-code and format tables are added.
                                    StartUp.GetDmnt(dsTemp);
                                    dsTemp.Tables.Add(CreateTableInfo().Copy());
                                    dsTemp.Tables.Add(CreateTableMST(StartUp.M_MA_THUE, "TableMST_NB").Copy());
                                    // The buyer's tax code is read from this voucher's header row,
                                    // not from the dialog's voucher.
                                    dsTemp.Tables.Add(CreateTableMST(dsTemp.Tables["TablePH"].Rows[0]["ma_so_thue"].ToString().TrimEnd(), "TableMST_NM").Copy());
                                    CreateFormatMoney(dsTemp);
                                    // Unlike the constructor, these run after the helper tables
                                    // are added. They find TableCT and TablePH by name, since
                                    // Table and Table1 are absent.
                                    UpdateEmptyTaxCode(dsTemp);
                                    GopDong90(dsTemp);
                                    FrmArcthd1.CalTax(dsTemp.Tables[0], dsTemp.Tables[1]);

                                    // DSource is replaced for each voucher and put back on
                                    // dsSource when the export ends.
                                    this.GridSearch.DSource = dsTemp;
                                    IntPtr intPtr = new System.Windows.Interop.WindowInteropHelper(this).Handle;

                                    this.GridSearch.V_XuatPdf_LT(basePath, filename, intPtr);
                                }
                            }
                            // The detail view goes back to the header view's filter, which the
                            // loop left on the dialog's voucher.
                            dsSource.Tables[1].DefaultView.RowFilter = dsSource.Tables[0].DefaultView.RowFilter;
                            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
                            this.GridSearch.DSource = dsSource;
                            condition = true;
                        }
                    }
                }
            }
            // condition is set only after a folder was chosen and the loop ended, so a cancelled
            // dialog asks nothing.
            if (condition)
            {
                if (ExMessageBox.Show(3901, "Chương trình đã thực hiện xong, có muốn mở thư mục chứa tệp PDF?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    System.Diagnostics.Process.Start(basePath);
            }
        }

        /// <summary>
        /// Previews every voucher in DsTrans's list through the continuous report, using
        /// StartUp.GetSttList.
        /// </summary>
        private void BtnXemLT_Click(object sender, RoutedEventArgs e)
        {
            if (this.GridSearch.XGReport.ActiveRecord == null)
                return;
            LoadDsSourceInLT(StartUp.GetSttList(SmVoucherLib.StartUpTrans.DsTrans));
            this.GridSearch.V_XemLT(StartUpTrans.Ma_ct);
        }

        /// <summary>
        /// Replaces GridSearch.DSource with a multi-voucher set for the given stt_rec list.
        /// Vouchers with nhom_bc "VcIn" are built from DsTrans; all others from dsSource, with
        /// totals copied, the header filter copied over, and the sub-rows added.
        /// </summary>
        private void LoadDsSourceInLT(string sttlist)
        {
            // Reads the active report record, so callers must have checked ActiveRecord first.
            if (IsPhieuht())
            {
                this.GridSearch.DSource = StartUp.GetDsSourceHTLT(SmVoucherLib.StartUpTrans.DsTrans, sttlist);
            }
            else
            {
                string table = "";
                // The table name is chosen from the DSource in place before it is replaced. It is
                // then used on both the new set and dsSource, so dsSource must have a table of
                // that name.
                if (this.GridSearch.DSource.Tables.Contains("Table"))
                    table = "Table";
                else
                    table = "TablePH";

                this.GridSearch.DSource = StartUp.GetDsSourceLT(dsSource, sttlist);
                // Totals on the new set's Table1 must be filled before the sub-rows are added
                // below.
                UpdateDataXemLT(this.GridSearch.DSource);
                // The new set shows the same header rows as dsSource, so DefaultView[0] below is
                // the voucher the dialog was opened on.
                this.GridSearch.DSource.Tables[table].DefaultView.RowFilter = dsSource.Tables[table].DefaultView.RowFilter;

                // The copy-box value is written into the first visible header row only.
                this.GridSearch.DSource.Tables[table].DefaultView[0]["so_ct_goc"] = txtctu0.Value;
                // The index passed is that of the last table in the new set.
                this.GridSearch.InsertSubRowLT(StartUpTrans.Ma_ct, this.GridSearch.DSource.Tables.Count - 1);
                StartUpTrans.SetPhIn(this.DataContext as DataTable);
            }
        }


        /// <summary>
        /// True when the active report's nhom_bc, trimmed, equals "VcIn". The record is cast
        /// directly, so it must be a data record.
        /// </summary>
        private bool IsPhieuht()
        {
            DataRecord rowview = (DataRecord)this.GridSearch.XGReport.ActiveRecord;
            DataRowView drv = rowview.DataItem as DataRowView;
            string nhom_bc = drv["nhom_bc"].ToString().Trim();
            return nhom_bc == "VcIn";
        }

        /// <summary>
        /// Adds a one-row FormatsTable holding M_IP_TIEN and M_IP_TIEN_NT from StartUp. The early
        /// return keeps repeat calls from adding a second table.
        /// </summary>
        public void CreateFormatMoney(DataSet ds)
        {
            if (ds.Tables.Contains("FormatsTable"))
                return;
            ds.Tables.Add(new DataTable("FormatsTable"));
            ds.Tables["FormatsTable"].Columns.Add(new DataColumn("M_IP_TIEN"));
            ds.Tables["FormatsTable"].Columns.Add(new DataColumn("M_IP_TIEN_NT"));

            DataRow drTemp = ds.Tables["FormatsTable"].NewRow();
            drTemp["M_IP_TIEN"] = StartUp.M_IP_TIEN;
            drTemp["M_IP_TIEN_NT"] = StartUp.M_IP_TIEN_NT;
            ds.Tables["FormatsTable"].Rows.Add(drTemp);
        }

        /// <summary>
        /// Every detail line except ma_loai "90" with a blank ma_thue_i gets "KT", so every non-90
        /// line has a tax code.
        /// </summary>
        public static void UpdateEmptyTaxCode(DataSet ds)
        {
            // Uses Table1 when present, otherwise TableCT, so it works on DsTrans copies and on
            // the renamed or temporary sets.
            string table = "Table1";
            if (!ds.Tables.Contains(table))
                table = "TableCT";
            DataRowCollection rowCollection = ds.Tables[table].Rows;


            // Lines of type "90" are left as they are, blank or not.
            for (int i = 0; i < rowCollection.Count; i++)
            {
                if (rowCollection[i]["ma_loai"].ToString().Trim() == "90")
                    continue;
                else if (string.IsNullOrEmpty(rowCollection[i]["ma_thue_i"].ToString().Trim()))
                    rowCollection[i]["ma_thue_i"] = "KT";
            }
        }
        /// <summary>
        /// For each header row with a non-blank stt_rec, replaces all its ma_loai "90" detail lines
        /// with one new line. That line holds the summed tien2 and tien_nt2; its other columns keep
        /// their defaults.
        /// </summary>
        public static void GopDong90(DataSet ds)
        {
            // Table and Table1 are tried first, then TablePH and TableCT, matching the names the
            // constructor and ExportPDT_LT use.
            string table = "Table";
            if (!ds.Tables.Contains(table))
                table = "TablePH";
            string table1 = "Table1";
            if (!ds.Tables.Contains(table1))
                table1 = "TableCT";
            foreach (DataRow row in ds.Tables[table].Rows)
            {
                string stt_rec = row["stt_rec"].ToString().Trim();
                if (string.IsNullOrEmpty(stt_rec))
                    continue;
                // A deferred query: it is evaluated again each time Count, Sum or ElementAt is
                // called, so it always reflects rows removed so far.
                var dong90 = ds.Tables[table1].AsEnumerable().Where(x => x["ma_loai"].ToString().Trim() == "90" && x["stt_rec"].ToString().Trim() == stt_rec);
                if (dong90.Count() == 0)
                    continue;//khong co loai 90 nao, bo qua
                DataRow dong90moi = ds.Tables[table1].NewRow();
                dong90moi["stt_rec"] = stt_rec;
                // The new key is the largest stt_rec0 of the voucher as a string, with "1"
                // appended. Example: "003" gives "0031", which sorts right after "003".
                dong90moi["stt_rec0"] = ds.Tables[table1].AsEnumerable().Where(x => x["stt_rec"].ToString().Trim() == stt_rec).Max(x => x["stt_rec0"].ToString()) + "1";
                dong90moi["ma_loai"] = "90";
                // Example: two "90" lines with tien2 100 and 50 become one line with 150. Values
                // that do not parse count as 0.
                dong90moi["tien2"] = dong90.Sum(x => ParseDecimal(x["tien2"], 0));
                dong90moi["tien_nt2"] = dong90.Sum(x => ParseDecimal(x["tien_nt2"], 0));

                //Tao dong moi sau khi lay tong, xoa cac dong o day
                int count = dong90.Count();
                // The count is taken first because the query shrinks as rows go. Each pass removes
                // the current first match until all original "90" lines are gone.
                for (int i = 0; i < count; i++)
                    ds.Tables[table1].Rows.Remove(dong90.ElementAt(0));//luon luon xoa dong dau tien

                //add dong moi vao
                ds.Tables[table1].Rows.Add(dong90moi);
            }
            // Marks the added rows as unchanged, so the merged table carries no pending changes.
            ds.Tables[table1].AcceptChanges();
        }
        /// <summary>
        /// Parses obj's text into a decimal. A null obj parses the text of defaultvalue instead.
        /// </summary>
        public static decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal iResult = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out iResult);
            return iResult;
        }
    }
}

/*
 * Prints, previews and exports to PDF either the voucher open in StartUpTrans or every listed
 * voucher in turn, through the GridSearch report control. The constructor copies
 * StartUpTrans.DsTrans into dsSource, filters it to the open voucher, renames its tables TablePH
 * and TableCT, and adds the info, tax-number and format tables the layouts bind to before tax is
 * computed. The single-voucher print, preview and export handlers take the active layout row from
 * GridSearch.XGReport and apply hddt to swap in e-invoice values. They then fill the detail fields
 * with InsertSubRow and call a GridSearch output method. Layouts flagged IsSelectedInlt use a
 * separately built list dataset instead of dsSource, and the print-count row bound as DataContext
 * is loaded in Form_Loaded and written back through StartUpTrans.SetPhIn.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.Resizing;
using Infragistics.Windows.Ribbon;
using Infragistics.Windows.Menus;
using Infragistics.Windows.Data;
using SmVoucherLib;
using System.Windows.Interop;
using Infragistics.Windows.DataPresenter.ControlGeneration;
using LorlaNor;
using FrmLogin = ARCTHD4.FrmLogin;
namespace ARCTHD5_HDDT
{
    /// <summary>
    /// Interaction logic for FrmIn.xaml
    /// </summary>
    public partial class FrmIn : JalroTra.Form
    {
        /// <summary>
        /// Working copy of StartUpTrans.DsTrans that the layouts in this window read. Its views
        /// stay filtered to one voucher between actions, and header edits made here, such as
        /// so_lien or ban_sao, stay in this copy.
        /// </summary>
        System.Data.DataSet dsSource = new System.Data.DataSet();
        /// <summary>
        /// True when the window was opened for nd51 layouts. It picks the report group and, in
        /// Form_Loaded, where so02 is taken from.
        /// </summary>
        bool IsND51;
        /// <summary>
        /// Set by hddt() on its first negation. dsSource is kept across actions, so a second print
        /// or preview from the same window finds the amounts already negated.
        /// </summary>
        bool amountsNegated;

        /// <summary>
        /// Order matters here. Columns are added and views filtered before the extra tables are
        /// appended, because TableMST_NM reads ma_so_thue from the filtered TablePH view, and
        /// UpdateEmptyTaxCode and GopDong90 look tables up by their new names.
        /// </summary>
        public FrmIn(bool isND51)
        {
            InitializeComponent();
            IsND51 = isND51;
            if (isND51)
            {
                // nd51 layouts come from the report group named by the open voucher's ma_file,
                // with report names matching the two patterns in the filter left out. Other
                // windows use rep_file from CommandInfo.
                GridSearch.ReportGroupName = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_file"].ToString();
                GridSearch.DefaultFilter = "report not like 'SOCTHDA_GTGT_XKho%' and report not like 'SOCTHDA_GTGT_HT_EI%'";

            }
            else GridSearch.ReportGroupName = StartUpTrans.CommandInfo["rep_file"].ToString();

            // RecordActivated keeps txtlien and the list-preview button in step with the layout
            // the user picks.
            GridSearch.XGReport.RecordActivated += new EventHandler<RecordActivatedEventArgs>(XGReport_RecordActivated);

            GridSearch.ReportPreviewMouseDoubleClick += new SmReport.ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);

            // With M_VIEW_LT "0", the list-preview button is hidden: its grid column collapses to
            // zero width, the window narrows to 760 and the button leaves the tab order.
            string a = StartupBase.SysObj.GetOption("M_VIEW_LT").ToString().Trim();
            if (a.Equals("0"))
            {
                this.frmIn.Width = 760;
                this.BtnList.ColumnDefinitions[3].Width = new System.Windows.GridLength(0);
                BtnXemLT.IsTabStop = false;
            }
            // DataSet.Copy copies schema and rows, so the columns added below, the filters and
            // later per-print edits stay out of StartUpTrans.DsTrans.
            this.dsSource = StartUpTrans.DsTrans.Copy();

            //Bg Get tkkt + bu
            StartUp.GetDmnt(this.dsSource);

            //so_lien and blank_copy
            DataColumn col = new DataColumn("so_lien", typeof(System.Int32));
            // so_lien defaults to 1 and so_ct_goc to 0. The print handlers overwrite both from the
            // text boxes before printing.
            col.DefaultValue = 1;
            this.dsSource.Tables[0].Columns.Add(col);
            col = new DataColumn("so_ct_goc", typeof(System.Int32));
            col.DefaultValue = 0;
            this.dsSource.Tables[0].Columns.Add(col);

            // ban_sao starts empty. The print loops set it on each run, either to "BẢN SAO" or
            // back to empty.
            col = new DataColumn("ban_sao", typeof(System.String));
            col.DefaultValue = "";
            this.dsSource.Tables[0].Columns.Add(col);

            // stt starts as "" on every detail row. InsertSubRow reads that as "not numbered yet"
            // and then fills stt, ma_vt and ten_vt itself.
            col = new DataColumn("stt", typeof(System.String));
            col.DefaultValue = "";
            this.dsSource.Tables[1].Columns.Add(col);
            col = new DataColumn("ma_vt", typeof(System.String));
            col.DefaultValue = "";
            this.dsSource.Tables[1].Columns.Add(col);

            // ten_vt may already come with the voucher, and adding a second column with the same
            // name would throw DuplicateNameException.
            if (!dsSource.Tables[1].Columns.Contains("ten_vt"))
            {
                col = new DataColumn("ten_vt", typeof(System.String));
                col.DefaultValue = "";
                this.dsSource.Tables[1].Columns.Add(col);
            }

            //stt_rec filter and sort
            this.dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            // Both views are limited to the open voucher's stt_rec, so DefaultView[0] here and in
            // the handlers is that voucher's header, and its details are ordered by stt_rec0.
            this.dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            this.dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
            
            //table_name
            this.dsSource.Tables[0].TableName = "TablePH";
            // Layouts and the helpers below find the tables by these names. The RowFilter and Sort
            // set above belong to each table's view and survive the rename.
            this.dsSource.Tables[1].TableName = "TableCT";

            /// tinh tax
            this.dsSource.Tables.Add(CreateTableInfo().Copy());
            // TableMST_NB spreads StartUp.M_MA_THUE over columns m1..m14, and TableMST_NM does the
            // same for the open voucher's ma_so_thue. Each is added as a Copy of a freshly built
            // table.
            this.dsSource.Tables.Add(CreateTableMST(StartUp.M_MA_THUE, "TableMST_NB").Copy());
            this.dsSource.Tables.Add(CreateTableMST(this.dsSource.Tables["TablePH"].DefaultView[0]["ma_so_thue"].ToString().TrimEnd(), "TableMST_NM").Copy());
            // FormatsTable carries M_IP_TIEN and M_IP_TIEN_NT for the layouts.
            CreateFormatMoney(this.dsSource);

            // Blank tax codes become "KT" first, then GopDong90 merges the ma_loai 90 rows. Only
            // after that does CalTax run over the header and the merged details.
            UpdateEmptyTaxCode(this.dsSource);
            GopDong90(this.dsSource);

            FrmArcthd5Hddt.CalTax(dsSource.Tables[0], dsSource.Tables[1]);

            //bind dstrans to frmin grid
            GridSearch.DSource = dsSource;

            // When M_LAN is "V", the caption comes from GetSysVar; any other language takes it
            // from GetSysVar2.
            if (StartUpTrans.M_LAN.Equals("V")) btnExport.Content = StartupBase.SysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            else btnExport.Content = StartupBase.SysObj.GetSysVar2("M_EXPORT_SIGN").ToString(); ;
        }

        /// <summary>
        /// Prepares the list dataset built in LoadDsSourceLT. Each row of "table1" gets
        /// t_tien_sau_ck_nt and t_tien_sau_ck from t_tien_nt2 and t_tien2, then CalTax2 runs over
        /// the whole table.
        /// </summary>
        void UpdateDataXemLT(DataSet ds)
        {
            DataTable tb = ds.Tables["table1"];
            foreach (DataRow row in tb.Rows)
            {
                row["t_tien_sau_ck_nt"] = row["t_tien_nt2"];
                row["t_tien_sau_ck"] = row["t_tien2"];
                row["so_seri"] = row["so_seri"];

            }
            FrmArcthd5Hddt.CalTax2(tb);
        }
        /// <summary>
        /// Builds a one-row table whose values come from the column defaults. NewRow fills each
        /// column with its DefaultValue, so M_PHONE, M_MST and the other four values are read once,
        /// when the table is made, and M_CUC_THUE is upper-cased.
        /// </summary>
        DataTable CreateTableInfo()
        {
            DataTable tbInfo = new DataTable();
            tbInfo.TableName = "TableInfo";
            DataColumn col = new DataColumn("M_PHONE", typeof(System.String));
            col.DefaultValue = StartUp.M_PHONE;
            tbInfo.Columns.Add(col);

            col = new DataColumn("M_MST", typeof(System.String));
            col.DefaultValue = StartUp.M_MA_THUE;
            tbInfo.Columns.Add(col);

            col = new DataColumn("M_Ten_CTY", typeof(System.String));
            col.DefaultValue = StartupBase.SysObj.GetSysVar("M_Ten_CTY").ToString();
            tbInfo.Columns.Add(col);

            col = new DataColumn("M_DIA_CHI", typeof(System.String));
            col.DefaultValue = StartupBase.SysObj.GetSysVar("M_DIA_CHI").ToString();
            tbInfo.Columns.Add(col);

            col = new DataColumn("M_TK_NH", typeof(System.String));
            col.DefaultValue = StartupBase.SysObj.GetOption("M_TK_NH").ToString();
            tbInfo.Columns.Add(col);

            col = new DataColumn("M_CUC_THUE", typeof(System.String));
            col.DefaultValue = StartupBase.SysObj.GetOption("M_CUC_THUE").ToString().ToUpper();
            tbInfo.Columns.Add(col);

            DataRow row1 = tbInfo.NewRow();
            tbInfo.Rows.Add(row1);

            return tbInfo;
        }
        /// <summary>
        /// Spreads a tax number over one-character columns m1, m2, ... so a layout can print it box
        /// by box, padding with empty columns up to m14. Example: "AB1" gives m1 "A", m2 "B", m3
        /// "1" and m4..m14 "". A value longer than 14 characters gets one column per character and
        /// no padding.
        /// </summary>
        DataTable CreateTableMST(String ma_so_thue, String tablename)
        {
            DataTable table = new DataTable();
            table.TableName = tablename;
            int len = ma_so_thue.Length;
            int i = 0;
            
            DataColumn col = null;

            for (i = 0; i < len; i++)
            {
                col = new DataColumn("m" + (i + 1).ToString(), typeof(System.String));
                col.DefaultValue = ma_so_thue.Substring(i, 1);
                table.Columns.Add(col);
            }
            // i carries over from the loop above, so padding starts right after the last
            // character.
            while (i < 14)
            {
                col = new DataColumn("m" + (i + 1).ToString(), typeof(System.String));
                col.DefaultValue = "";
                table.Columns.Add(col);
                i++;
            }
            // The single row takes every column's DefaultValue, which holds the characters.
            DataRow row = table.NewRow();
            table.Rows.Add(row);
            return table;
        }

        /// <summary>
        /// Loads the print-count row for this voucher type through GetPhIn and binds it as
        /// DataContext. BtnIn, BtnXem and LoadDsSourceLT later write it back with SetPhIn.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            DataTable dt = StartUpTrans.GetPhIn();
            // When no row is saved, a new one starts with so01 set to 0 and so02 set to DmctInfo
            // so_lien, or to 1 when that is DBNull.
            if (dt.Rows.Count == 0)
            {
                DataRow row = dt.NewRow();
                row["ma_ct"] = StartUpTrans.Ma_ct;
                row["stt_rec"] = this.dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                row["so01"] = 0;
                row["so02"] = StartUpTrans.DmctInfo["so_lien"] == DBNull.Value ? 1 : StartUpTrans.DmctInfo["so_lien"];
                dt.Rows.Add(row);
            }

            // With exactly one row, so02 is reset on each load. nd51 windows take the voucher's
            // so_lien_hd unless qsResult from_dmqs is "1"; all other cases take DmctInfo so_lien.
            if (dt.Rows.Count == 1)
            {
                DataRow row = dt.Rows[0];
                if (IsND51 && !StartUp.qsResult["from_dmqs"].ToString().Equals("1"))
                {
                    row["so02"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"].ToString().Trim();
                }
                else
                {
                    row["so02"] = StartUpTrans.DmctInfo["so_lien"];
                }
            }

            DataContext = dt;
            this.txtctu0.Focus();
        }
        /// <summary>
        /// Ignores group-by and other non-data records. For the chosen layout, BtnXemLT is enabled
        /// only when is_rptlt parses to 1.
        /// </summary>
        private void XGReport_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null || GridSearch.XGReport.ActiveRecord.RecordType != RecordType.DataRecord) return;
            DataRowView d1 = ((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView);
            string nd51 = d1["nd51"].ToString();
            BtnXemLT.IsEnabled = ToInt(d1["is_rptlt"], 0) == 1;

            // An nd51 layout locks txtlien to the voucher's so_lien_hd unless from_dmqs is "1".
            // Otherwise the box is editable and starts from DmctInfo so_lien.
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

        /// <summary>
        /// Trims before parsing, so " 1 " reads as 1.
        /// </summary>
        private int ToInt(object value, int defaultvalue)
        {
            int result = defaultvalue;
            int.TryParse(value.ToString().Trim(), out result);
            return result;
        }
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window without printing and without saving the DataContext row.
            if (e.Key == Key.Escape)
            {
                this.Close();
            }

        }
        #region ■Xử lý lưới
        /// <summary>
        /// Prints the open voucher. IsSelectedInlt layouts print one list dataset and close. Other
        /// layouts first get e-invoice values from hddt, then print so_lien runs, each a separate
        /// V_In call with its own so_lien and ban_sao, and finally record the print count.
        /// </summary>
        private void BtnIn_Click(object sender, RoutedEventArgs e)
        {
            // Without an active layout row nothing happens and the window stays open.
            if (this.GridSearch.XGReport.ActiveRecord == null) return;
            string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            if (GridSearch.IsSelectedInlt)
            {
                // VcIn layouts take their data from GetDsSourceHTLT over DsTrans; all other
                // layouts go through LoadDsSourceLT over dsSource.
                if (IsPhieuht()) GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, stt_rec);
                else LoadDsSourceLT(stt_rec);
                GridSearch.V_In(1);
                this.Close();
            }
            else
            {

                DataRowView r = (this.GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;

                hddt();
                // When txtlien is empty (Value null), the window closes without printing.
                if (this.txtlien.Value != null)
                {
                    // An nd51 layout with mau_tu_in "1" that has already printed (GetSl_in not
                    // "0") needs a successful FrmLogin before reprinting. A failed login returns
                    // with the window still open.
                    if (r["mau_tu_in"].ToString() == "1" && r["nd51"].ToString() == "1")
                        if (!StartUpTrans.GetSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToString().Equals("0"))
                        {
                            FrmLogin f = new FrmLogin();
                            f.ShowDialog();
                            if (!f.IsLogined) return;
                        }
                    // The text box values go into the header row that every run binds to.
                    // Convert.ToInt16 throws FormatException when txtlien.Text is not a number.
                    this.dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = this.txtctu0.Text;
                    this.dsSource.Tables[0].DefaultView[0]["so_lien"] = Convert.ToInt16(this.txtlien.Text);
                    this.dsSource.Tables[0].DefaultView[0]["ht_tt"] = this.txtHt_tt.Text;
                    int i = 1;
                    //in
                    int so_lien_phat_hanh = 0;
                    int so_lien_xac_minh = 0;

                    // so_lan_in is the count StartUpTrans.GetSo_lien returns for this layout and
                    // voucher. so_lien_phat_hanh comes from so_lien_hd and stays 0 when that is
                    // blank or not a number.
                    int so_lan_in = Convert.ToInt32(StartUpTrans.GetSo_lien((DataRecord)this.GridSearch.XGReport.ActiveRecord, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()));
                    // số liên phát hành và số liên xác minh của chứng từ
                    int.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString(), out so_lien_phat_hanh);
                    int.TryParse(StartUpTrans.DmctInfo["so_lien_xac_minh"].ToString(), out so_lien_xac_minh);

                    if (so_lan_in > so_lien_phat_hanh) this.dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                    int sl_in = Convert.ToInt16(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"]);
                    if (sl_in >= 1) this.dsSource.Tables["TablePH"].DefaultView[0]["ban_sao"] = "BẢN SAO";

                    // The run count is the entered number divided by the layout's so_lien cell,
                    // rounded up. For example, txtlien 5 with a layout so_lien of 2 gives
                    // ceil(2.5) = 3 runs.
                    int so_lien = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(this.txtlien.Text) / Convert.ToDouble((this.GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));
                    if (((this.GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["nd51"].ToString() != "1")
                        so_lien_phat_hanh = so_lien;//khi ko phai là mau_nd51 thi gan so_lien_phat_hanh == so_lien, để in hết tất cả bản copy
                    // Each run sets ban_sao from so_lan_in, so_lien_phat_hanh and sl_in. Example:
                    // so_lan_in 1, so_lien_phat_hanh 3 and sl_in 0 leave runs 2 and 3 unmarked,
                    // and mark run 1 and any run past 3. When so_lan_in exceeds so_lien_phat_hanh,
                    // or sl_in is 1 or more, every run is marked.
                    while (i <= so_lien)
                    {
                        if (so_lan_in > so_lien_phat_hanh) this.dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";//tương ứng với các bản in ra nhỏ hơn số lần in khi scl > 0 (số liên hóa đơn).
                        else
                        {
                            if (i > so_lan_in && i <= so_lien_phat_hanh && sl_in < 1)
                            {
                                this.dsSource.Tables[0].DefaultView[0]["ban_sao"] = "";
                            }
                            else this.dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                        }

                        // so_lien cycles through 1..so_lien_phat_hanh. With so_lien_phat_hanh 3,
                        // runs 1 to 5 get 1, 2, 3, 1, 2, because a remainder of 0 becomes 3. A
                        // so_lien_phat_hanh of 0 gives 0 on every run.
                        this.dsSource.Tables[0].DefaultView[0]["so_lien"] = so_lien_phat_hanh == 0 || i % so_lien_phat_hanh <= 0 ? so_lien_phat_hanh : i % so_lien_phat_hanh;
                        // InsertSubRow runs before each V_In, so the detail fields the layout
                        // reads are filled for that run.
                        this.InsertSubRow();

                        // The second V_In argument is true only for unmarked runs numbered up to
                        // so_lien_xac_minh. In the example above, with so_lien_xac_minh 2, run 2
                        // gets true and run 3 gets false.
                        GridSearch.V_In(1, so_lien_xac_minh >= i && string.IsNullOrEmpty(this.dsSource.Tables[0].DefaultView[0]["ban_sao"].ToString()));
                        i++;
                    }

                    //update sl_in
                    if (((this.GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["nd51"].ToString() == "1")
                    {
                        // Only a successful nd51 print is counted. UpdateSl_in records it with the
                        // layout id and txtlien, and sl_in in DsTrans is re-read so the next
                        // action on the open voucher sees it.
                        if (GridSearch.PrintSuccess)
                        {
                            StartUpTrans.UpdateSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString(), ((this.GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["id"].ToString(), this.txtlien.Text);
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"] = StartUpTrans.GetSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToString();
                        }
                    }

                    // Writes the DataContext row back through SetPhIn once printing is done.
                    StartUpTrans.SetPhIn(DataContext as DataTable);
                }
                this.Close();
            }
        }
        /// <summary>
        /// Fills the fields the layout reads for the current dsSource voucher, then lets GridSearch
        /// add its sub rows for Ma_ct. On every call, t_tien_sau_ck_nt and t_tien_sau_ck are set
        /// from t_tien_nt2 and t_tien2.
        /// </summary>
        private void InsertSubRow()
        {
            dsSource.Tables[0].DefaultView[0]["t_tien_sau_ck_nt"] = dsSource.Tables[0].DefaultView[0]["t_tien_nt2"];
            dsSource.Tables[0].DefaultView[0]["t_tien_sau_ck"] = dsSource.Tables[0].DefaultView[0]["t_tien2"];
            dsSource.Tables[0].DefaultView[0]["so_seri"] = dsSource.Tables[0].DefaultView[0]["so_seri"];
            int i = 1;
            // chứng từ không có chi tiết hàng hoá, lấy diễn giải của các dòng chi tiết làm tên hàng
            if (dsSource.Tables[1].DefaultView.ToTable().Select("stt <> ''").Count() == 0)
            {
                // This block runs only when no detail row of the voucher has stt set yet. The
                // header takes thue_suati from the first detail row, rows are numbered 1, 2, ...
                // in stt_rec0 order, and ten_vt comes from dien_giaii. Once the rows are numbered,
                // later calls skip it. The view must hold at least one detail row.
                dsSource.Tables[0].DefaultView[0]["thue_suat"] = dsSource.Tables[1].DefaultView[0]["thue_suati"];
                i = 1;
                foreach (DataRowView r in dsSource.Tables[1].DefaultView)
                {
                    r["stt"] = i;
                    r["ma_vt"] = "";
                    r["ten_vt"] = r["dien_giaii"].ToString().Trim();
                    i++;
                }
            }
            GridSearch.InsertSubRow(StartUpTrans.Ma_ct, 1);
        }

        /// <summary>
        /// Does the same filling as InsertSubRow, but always and on a dataset passed in. It numbers
        /// every detail row, binds dsInput to GridSearch before GridSearch.InsertSubRow, and
        /// returns that same dataset. ExportPDT_LT uses it on each per-voucher dataset.
        /// </summary>
        private DataSet InsertSubRow2(DataSet dsInput)
        {
            dsInput.Tables[0].DefaultView[0]["t_tien_sau_ck_nt"] = dsInput.Tables[0].DefaultView[0]["t_tien_nt2"];
            dsInput.Tables[0].DefaultView[0]["t_tien_sau_ck"] = dsInput.Tables[0].DefaultView[0]["t_tien2"];
            dsInput.Tables[0].DefaultView[0]["so_seri"] = dsInput.Tables[0].DefaultView[0]["so_seri"];
            int i = 1;
            dsInput.Tables[0].DefaultView[0]["thue_suat"] = dsInput.Tables[1].DefaultView[0]["thue_suati"];
            i = 1;
            foreach (DataRowView r in dsInput.Tables[1].DefaultView)
            {
                r["stt"] = i;
                r["ma_vt"] = "";
                r["ten_vt"] = r["dien_giaii"].ToString().Trim();
                i++;
            }
            GridSearch.DSource = dsInput;
            GridSearch.InsertSubRow(StartUpTrans.Ma_ct, 1);
            return dsInput;
        }
        /// <summary>
        /// Prints every voucher in DsTrans in turn with the active layout. Layouts with mau_tu_in
        /// "1" are refused while IsQLHD is set, and StartUpTrans.M_IN_HOI_CK 1 asks for
        /// confirmation first.
        /// </summary>
        private void BtnInLT_Click(object sender, RoutedEventArgs e)
        {
            if (this.GridSearch.XGReport.ActiveRecord == null) return;
            DataRowView d1 = ((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView);
            string nd51 = d1["nd51"].ToString();
            string is_template = d1["mau_tu_in"].ToString();

            if (StartUp.IsQLHD && is_template == "1")
            { ExMessageBox.Show(470, "Có chứng từ thuộc mẫu hóa đơn tự in, không in liên tục được!", MessageBoxButton.OK, MessageBoxImage.Information); return; }
            if (StartUpTrans.M_IN_HOI_CK == 1)
            {
                if (ExMessageBox.Show(940, "Có chắc chắn in tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    return;
                }
            }
            // IsSelectedInlt layouts send all stt_rec values from GetSttList in one V_In call and
            // then close.
            if (GridSearch.IsSelectedInlt)
            {
                if (IsPhieuht()) GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, StartUp.GetSttList(StartUpTrans.DsTrans));
                else LoadDsSourceLT(StartUp.GetSttList(dsSource));
                GridSearch.V_In(1);
                this.Close();
            }
            else
            {
                if (this.txtlien.Value != null)
                {
                    // As in BtnIn_Click, an already printed nd51 voucher with mau_tu_in "1" needs
                    // a login first. Here the open voucher's header is also given "BẢN SAO", which
                    // the per-run logic below sets again.
                    if (is_template == "1" && ((this.GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["nd51"].ToString() == "1")
                        if (!StartUpTrans.GetSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToString().Equals("0"))
                        {
                            FrmLogin f = new FrmLogin();
                            f.ShowDialog();
                            if (!f.IsLogined) return;
                            this.dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                        }

                    // FrmArcthd5Hddt.iRow is the DsTrans row whose filter is restored after the
                    // loop.
                    int lst_rp_index_start = FrmArcthd5Hddt.iRow;
                    int i = 1;
                    // list_scl gets one GetSo_lien count per voucher on its first run. Because i
                    // starts at 1, entry i - 1 belongs to voucher i.
                    List<int> list_scl = new List<int>();
                    int so_lien_xac_minh = 0;
                    int.TryParse(StartUpTrans.DmctInfo["so_lien_xac_minh"].ToString(), out so_lien_xac_minh);

                    //in lien tục ch.từ selecetd
                    int so_lien = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(this.txtlien.Text) / Convert.ToDouble((this.GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));
                    
                    // Walks rows from index 1 up to the DsTrans row count, reading each voucher's
                    // stt_rec from the same index in dsSource, whose rows were copied from DsTrans
                    // in the same order. The run count so_lien is shared by every voucher.
                    for (i = 1; i < StartUpTrans.DsTrans.Tables[0].Rows.Count; i++)
                    {
                        int j = 1;
                        int sl_in = 0;
                        while (j <= so_lien)
                        {
                            // Views are refiltered to voucher i on every run, so DefaultView[0]
                            // and InsertSubRow work on that voucher. Afterwards dsSource is
                            // filtered back to the open voucher.
                            string stt_rec_in = dsSource.Tables[0].Rows[i]["stt_rec"].ToString();
                            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec = '" + stt_rec_in + "'";
                            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec = '" + stt_rec_in + "'";
                            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
                            if (j == 1)
                            {
                                list_scl.Add(Convert.ToInt32(StartUpTrans.GetSo_lien((DataRecord)GridSearch.XGReport.ActiveRecord, dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString())));
                            }
                            // Vouchers with status "3" are skipped on every run, though their
                            // GetSo_lien count is still added.
                            if (dsSource.Tables[0].DefaultView[0]["status"].ToString() != "3")
                            {
                                int lst_rp_index_1 = list_scl[i - 1];

                                int so_lien_phat_hanh_1 = 0;
                                int.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString(), out so_lien_phat_hanh_1);

                                if (((this.GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["nd51"].ToString() != "1")
                                    so_lien_phat_hanh_1 = so_lien;

                                // sl_in is read from DsTrans on the first run only and kept for
                                // the voucher's later runs. A count recorded after run 1 therefore
                                // does not change the marks of runs 2 and up.
                                if (j == 1)
                                    sl_in = Convert.ToInt16(StartUpTrans.DsTrans.Tables[0].Rows[i]["sl_in"]);

                                if (sl_in >= 1) dsSource.Tables["TablePH"].DefaultView[0]["ban_sao"] = "BẢN SAO";

                                // Uses the same marking rules and so_lien cycling as BtnIn_Click,
                                // with j as the run number and lst_rp_index_1 as the voucher's
                                // count.
                                if (lst_rp_index_1 > so_lien_phat_hanh_1)
                                    dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                                else if (j > lst_rp_index_1 && j <= so_lien_phat_hanh_1 && sl_in < 1)
                                    dsSource.Tables[0].DefaultView[0]["ban_sao"] = "";
                                else
                                    dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";

                                dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = this.txtctu0.Text;
                                dsSource.Tables[0].DefaultView[0]["so_lien"] = so_lien_phat_hanh_1 == 0 || j % so_lien_phat_hanh_1 <= 0 ? so_lien_phat_hanh_1 : j % so_lien_phat_hanh_1;
                                dsSource.Tables[0].DefaultView[0]["ht_tt"] = this.txtHt_tt.Text;

                                this.InsertSubRow();

                                GridSearch.V_In(System.Convert.ToInt16(1), so_lien_xac_minh >= j && string.IsNullOrEmpty(dsSource.Tables[0].DefaultView[0]["ban_sao"].ToString()));

                                //update sl_in: self-printed layouts, and mau_tu_in "2" nd51 layouts for
                                // rows using e-invoices, after the first successful run
                                if ((is_template == "1" || (is_template == "2" && nd51 == "1" && dsSource.Tables[0].Rows[i]["sd_hddt_yn"].ToString().Trim().Equals("1"))) && j == 1 && GridSearch.PrintSuccess)
                                {
                                    StartUpTrans.UpdateSl_in(dsSource.Tables[0].Rows[i]["stt_rec"].ToString(), ((this.GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["id"].ToString(), this.txtlien.Text);
                                    StartUpTrans.DsTrans.Tables[0].Rows[i]["sl_in"] = StartUpTrans.GetSl_in(dsSource.Tables[0].Rows[i]["stt_rec"].ToString()).ToString();
                                }

                            }
                            j++;
                        }
                    }

                    //update 'ban_in'
                    StartUpTrans.SetPhIn(DataContext as DataTable);
                    // đặt lại bộ lọc ở cuối, nếu đặt ở trên thì bộ lọc ban đầu sẽ bị thay đổi -> lần 2 sẽ bị sai
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[lst_rp_index_start]["stt_rec"].ToString() + "'";
                    // DsTrans goes back to the iRow voucher first. dsSource is then refiltered to
                    // whatever DsTrans's header view shows, so the window's single-voucher actions
                    // work on that voucher again.
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[lst_rp_index_start]["stt_rec"].ToString() + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
                    this.dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
                    this.dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
                    this.dsSource.Tables[1].DefaultView.Sort = "stt_rec0";

                }
            }


        }
        /// <summary>
        /// A double click on a layout previews it the same way as BtnXem.
        /// </summary>
        void GridSearch_ReportPreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            BtnXem_Click(sender, e);
        }
        /// <summary>
        /// Previews the open voucher. After hddt, a nonzero GetSl_in marks the preview "BẢN SAO"
        /// and copies the count into DsTrans sl_in. so_lien is not set here, so the header keeps
        /// the value left by the last print or its default of 1.
        /// </summary>
        private void BtnXem_Click(object sender, RoutedEventArgs e)
        {
            if (this.GridSearch.XGReport.ActiveRecord == null) return;
            string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            if (GridSearch.IsSelectedInlt)
            {
                if (IsPhieuht()) GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, stt_rec);
                else LoadDsSourceLT(stt_rec);
                GridSearch.V_Xem();
            }
            else
            {
                hddt();

                string tmp = StartUpTrans.GetSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToString();

                if (!tmp.Equals("0"))
                {
                    this.dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"] = tmp;

                }
                this.dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = this.txtctu0.Text;
                this.dsSource.Tables[0].DefaultView[0]["ht_tt"] = this.txtHt_tt.Text;

                InsertSubRow();
                GridSearch.V_Xem();

                StartUpTrans.SetPhIn(DataContext as DataTable);
            }
        }
        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
        /// <summary>
        /// LostFocus is a routed event and can arrive while focus stays inside the editor. Only
        /// once focus has left the editor does an empty value become 0.
        /// </summary>
        private void txtctu0_LostFocus(object sender, RoutedEventArgs e)
        {

            if (!txtctu0.IsFocusWithin)
            {
                if (Convert.ToString(txtctu0.Value) == "") txtctu0.Value = 0;
                return;
            }
        }

        /// <summary>
        /// txtlien follows the same rule: an empty value becomes 0 once focus has left the editor.
        /// </summary>
        private void txtlien_LostFocus(object sender, RoutedEventArgs e)
        {

            if (!txtlien.IsFocusWithin)
            {
                if (Convert.ToString(txtlien.Value) == "") txtlien.Value = 0;
                return;
            }
        }
        #region ■Export
        /// <summary>
        /// Exports the open voucher as a PDF named by GetFileNameExportWithSignature, and only when
        /// the header view shows exactly one voucher. IsSelectedInlt layouts load their list
        /// dataset first, but hddt and InsertSubRow still run on dsSource before V_XuatPdf.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (dsSource.Tables[0].DefaultView.Count == 1)
            {
                string fileName = StartUpTrans.GetFileNameExportWithSignature(dsSource.Tables[0].DefaultView[0]);
                var hwnd = new WindowInteropHelper(this).Handle;

                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                if (GridSearch.IsSelectedInlt)
                {
                    if (IsPhieuht()) GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, stt_rec);
                    else LoadDsSourceLT(stt_rec);
                }

                hddt();
                InsertSubRow();
                GridSearch.V_XuatPdf(fileName, hwnd);
            }
        }
        #endregion
        /// <summary>
        /// Moves the caret to the start before keyboard focus leaves txtHt_tt.
        /// </summary>
        private void txtHt_tt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtHt_tt.SelectionStart = 0;
        }

        /// <summary>
        /// Writes ht_tt into the header at once, so any output reads the typed value even before a
        /// button copies it again.
        /// </summary>
        private void txtHt_tt_LostFocus(object sender, RoutedEventArgs e)
        {
            this.dsSource.Tables[0].DefaultView[0]["ht_tt"] = txtHt_tt.Text;
        }

        /// <summary>
        /// Applies e-invoice values to the current voucher in dsSource only when all three hold:
        /// the layout's is_hddt is not "1", M_SD_HDDT is "1", and the voucher's sd_hddt_yn is not
        /// "0". Each e-invoice field replaces its printed field only when it is non-blank. Amounts
        /// are negated in place, once per window.
        /// </summary>
        void hddt()
        {
            DataRowView r = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            //lấy so_seri_hddt, so_ct_hddt, mau_hddt của hóa đơn điện tử để in
            if (!r["is_hddt"].ToString().Equals("1") && StartupBase.SysObj.GetOption("M_SD_HDDT").ToString().Equals("1") && !this.dsSource.Tables["TablePH"].DefaultView[0]["sd_hddt_yn"].ToString().Trim().Equals("0"))
            {
                if (this.dsSource.Tables["TablePH"].DefaultView[0]["so_seri_hddt"].ToString().Trim() != string.Empty) this.dsSource.Tables["TablePH"].DefaultView[0]["so_seri"] = this.dsSource.Tables["TablePH"].DefaultView[0]["so_seri_hddt"].ToString();
                if (this.dsSource.Tables["TablePH"].DefaultView[0]["so_ct_hddt"].ToString().Trim() != string.Empty) this.dsSource.Tables["TablePH"].DefaultView[0]["so_ct"] = this.dsSource.Tables["TablePH"].DefaultView[0]["so_ct_hddt"].ToString();
                if (this.dsSource.Tables["TablePH"].DefaultView[0]["mau_hddt"].ToString().Trim() != string.Empty) this.dsSource.Tables["TablePH"].DefaultView[0]["mau_hd"] = this.dsSource.Tables["TablePH"].DefaultView[0]["mau_hddt"].ToString();

                string stt_rec_hdb = "";
                int i = 0;
                // Stops at the first detail row with a non-blank stt_rec_hdb.
                for (i = 0; i < this.dsSource.Tables["TableCT"].DefaultView.Count; i++)
                {
                    if (!string.IsNullOrEmpty(this.dsSource.Tables["TableCT"].DefaultView[i]["stt_rec_hdb"].ToString().Trim()))
                    {
                        stt_rec_hdb = this.dsSource.Tables["TableCT"].DefaultView[i]["stt_rec_hdb"].ToString().Trim();
                        break;
                    }
                }
                //truong hop am tham cha
                string[] lst_str_col = { "t_tien2", "t_tien_nt2", "t_thue", "t_thue_nt", "t_tt", "t_tt_nt" 
                                ,"t_thuefree", "t_thue0", "t_thue5", "t_thue8", "t_thue10", "t_tien_sau_ck_nt", "t_tien_sau_ck"
                                ,"t_tien_hangfree", "t_tien_hang0", "t_tien_hang5", "t_tien_hang8", "t_tien_hang10"
                                ,"t_thanh_toanfree", "t_thanh_toan0", "t_thanh_toan5", "t_thanh_toan8", "t_thanh_toan10"
                                ,"t_thuefree_nt", "t_thue0_nt", "t_thue5_nt", "t_thue8_nt", "t_thue10_nt"
                                ,"t_tien_hangfree_nt", "t_tien_hang0_nt", "t_tien_hang5_nt", "t_tien_hang8_nt", "t_tien_hang10_nt"
                                ,"t_thanh_toanfree_nt", "t_thanh_toan0_nt", "t_thanh_toan5_nt", "t_thanh_toan8_nt", "t_thanh_toan10_nt"
                                };
                // When M_TT_AD_HDDT is 2, the header totals in lst_str_col are negated, and on
                // each detail row so are so_luong, tien2, tien_nt2, thue and thue_nt. A value that
                // doesn't parse is written back as 0: 1500 becomes -1500, and DBNull becomes 0.
                if (StartUp.M_TT_AD_HDDT.Equals(2) && !amountsNegated)//hddt gui am tham cha
                {
                    amountsNegated = true;

                    foreach (string column in lst_str_col) this.dsSource.Tables[0].DefaultView[0][column] = -ParseDecimal(dsSource.Tables[0].DefaultView[0][column],0);

                    foreach (DataRowView r1 in this.dsSource.Tables["TableCT"].DefaultView)
                    {
                        var so_luong = new decimal(0); decimal.TryParse(r1["so_luong"].ToString().Trim(), out so_luong);
                        r1["so_luong"] = -so_luong;
                        var tien2 = new decimal(0); decimal.TryParse(r1["tien2"].ToString().Trim(), out tien2);
                        r1["tien2"] = -tien2;
                        var tien_nt2 = new decimal(0); decimal.TryParse(r1["tien_nt2"].ToString().Trim(), out tien_nt2);
                        r1["tien_nt2"] = -tien_nt2;
                        var thue = new decimal(0); decimal.TryParse(r1["thue"].ToString().Trim(), out thue);
                        r1["thue"] = -thue;
                        var thue_nt = new decimal(0); decimal.TryParse(r1["thue_nt"].ToString().Trim(), out thue_nt);
                        r1["thue_nt"] = -thue_nt;
                    }

                }
                // AcceptChanges commits the header edits only; TableCT rows keep their modified
                // state.
                this.dsSource.Tables["TablePH"].AcceptChanges();
            }
        }

        /// <summary>
        /// Does the same substitution as hddt() on a given dataset, for ExportPDT_LT's per-voucher
        /// copies. It has no amountsNegated guard, so each call on the same dataset flips the signs
        /// again. ExportPDT_LT calls it once per freshly built dataset.
        /// </summary>
        void hddt(System.Data.DataSet ds)
        {
            DataRowView r = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            //lấy so_seri_hddt, so_ct_hddt, mau_hddt của hóa đơn điện tử để in
            if (!r["is_hddt"].ToString().Equals("1") && StartupBase.SysObj.GetOption("M_SD_HDDT").ToString().Equals("1") && !ds.Tables["TablePH"].DefaultView[0]["sd_hddt_yn"].ToString().Trim().Equals("0"))
            {
                if (ds.Tables["TablePH"].DefaultView[0]["so_seri_hddt"].ToString().Trim() != string.Empty) ds.Tables["TablePH"].DefaultView[0]["so_seri"] = ds.Tables["TablePH"].DefaultView[0]["so_seri_hddt"].ToString();
                if (ds.Tables["TablePH"].DefaultView[0]["so_ct_hddt"].ToString().Trim() != string.Empty) ds.Tables["TablePH"].DefaultView[0]["so_ct"] = ds.Tables["TablePH"].DefaultView[0]["so_ct_hddt"].ToString();
                if (ds.Tables["TablePH"].DefaultView[0]["mau_hddt"].ToString().Trim() != string.Empty) ds.Tables["TablePH"].DefaultView[0]["mau_hd"] = ds.Tables["TablePH"].DefaultView[0]["mau_hddt"].ToString();

                string stt_rec_hdb = "";
                int i = 0;
                for (i = 0; i < ds.Tables["TableCT"].DefaultView.Count; i++)
                {
                    if (!string.IsNullOrEmpty(ds.Tables["TableCT"].DefaultView[i]["stt_rec_hdb"].ToString().Trim()))
                    {
                        stt_rec_hdb = ds.Tables["TableCT"].DefaultView[i]["stt_rec_hdb"].ToString().Trim();
                        break;
                    }
                }
                //truong hop am tham cha
                bool isReturnInv = StartUp.M_TT_AD_HDDT.Equals(2);
                if (isReturnInv)//hddt gui am tham cha
                {
                    string[] lst_str_col = { "t_tien2", "t_tien_nt2", "t_thue", "t_thue_nt", "t_tt", "t_tt_nt" 
                                ,"t_thuefree", "t_thue0", "t_thue5", "t_thue8", "t_thue10", "t_tien_sau_ck_nt", "t_tien_sau_ck"
                                ,"t_tien_hangfree", "t_tien_hang0", "t_tien_hang5", "t_tien_hang8", "t_tien_hang10"
                                ,"t_thanh_toanfree", "t_thanh_toan0", "t_thanh_toan5", "t_thanh_toan8", "t_thanh_toan10"
                                ,"t_thuefree_nt", "t_thue0_nt", "t_thue5_nt", "t_thue8_nt", "t_thue10_nt"
                                ,"t_tien_hangfree_nt", "t_tien_hang0_nt", "t_tien_hang5_nt", "t_tien_hang8_nt", "t_tien_hang10_nt"
                                ,"t_thanh_toanfree_nt", "t_thanh_toan0_nt", "t_thanh_toan5_nt", "t_thanh_toan8_nt", "t_thanh_toan10_nt"};
                    foreach (string column in lst_str_col) ds.Tables[0].DefaultView[0][column] = -ParseDecimal(ds.Tables[0].DefaultView[0][column],0);

                }
                foreach (DataRowView r1 in ds.Tables["TableCT"].DefaultView)
                {
                    if (isReturnInv)
                    {
                        var so_luong = new decimal(0); decimal.TryParse(r1["so_luong"].ToString().Trim(), out so_luong);
                        r1["so_luong"] = -so_luong;
                        var tien2 = new decimal(0); decimal.TryParse(r1["tien2"].ToString().Trim(), out tien2);
                        r1["tien2"] = -tien2;
                        var tien_nt2 = new decimal(0); decimal.TryParse(r1["tien_nt2"].ToString().Trim(), out tien_nt2);
                        r1["tien_nt2"] = -tien_nt2;
                        var thue = new decimal(0); decimal.TryParse(r1["thue"].ToString().Trim(), out thue);
                        r1["thue"] = -thue;
                        var thue_nt = new decimal(0); decimal.TryParse(r1["thue_nt"].ToString().Trim(), out thue_nt);
                        r1["thue_nt"] = -thue_nt;

                    }
                }

                ds.Tables["TablePH"].AcceptChanges();
            }
        }
        /// <summary>
        /// List version for LoadDsSourceLT, where every row of table_name is handled on its own.
        /// The layout's is_hddt must not be "1" and Sys.Option.M_SD_HDDT must not be "0". After
        /// that, each row is changed only when its own sd_hddt_yn is not "0".
        /// </summary>
        void hddtLT(System.Data.DataSet ds, string table_name)
        {
            DataRowView r = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            //lấy so_seri_hddt, so_ct_hddt, mau_hddt của hóa đơn điện tử để in
            if (!r["is_hddt"].ToString().Equals("1") && !JalroTra.Sys.Option.M_SD_HDDT.Trim().Equals("0"))
            {
                for (int i = 0; i < ds.Tables[table_name].Rows.Count; i++)
                {
                    var r1 = ds.Tables[table_name].Rows[i];
                    string stt_rec = r1["stt_rec"].ToString().Trim();
                    if (!r1["sd_hddt_yn"].ToString().Trim().Equals("0"))
                    {
                        if (r1["so_seri_hddt"].ToString().Trim() != string.Empty) r1["so_seri"] = r1["so_seri_hddt"].ToString();
                        if (r1["so_ct_hddt"].ToString().Trim() != string.Empty) r1["so_ct"] = r1["so_ct_hddt"].ToString();
                        if (r1["mau_hddt"].ToString().Trim() != string.Empty) r1["mau_hd"] = r1["mau_hddt"].ToString();

                        string stt_rec_hdb = "";

                        // Finds the first row with the same stt_rec and a non-blank stt_rec_hdb.
                        var x = from row in ds.Tables[table_name].AsEnumerable() where row["stt_rec"].ToString().Trim() == stt_rec && !string.IsNullOrEmpty(row["stt_rec_hdb"].ToString().Trim()) select row;
                        if (x.Count() != 0) stt_rec_hdb = x.ToList()[0]["stt_rec_hdb"].ToString().Trim();

                        //truong hop am tham cha
                        string[] lst_str_col = { "t_tien2", "t_tien_nt2", "t_thue", "t_thue_nt", "t_tt", "t_tt_nt" 
                                ,"t_thuefree", "t_thue0", "t_thue5", "t_thue8", "t_thue10", "t_tien_sau_ck_nt", "t_tien_sau_ck"
                                ,"t_tien_hangfree", "t_tien_hang0", "t_tien_hang5", "t_tien_hang8", "t_tien_hang10"
                                ,"t_thanh_toanfree", "t_thanh_toan0", "t_thanh_toan5", "t_thanh_toan8", "t_thanh_toan10"
                                ,"t_thuefree_nt", "t_thue0_nt", "t_thue5_nt", "t_thue8_nt", "t_thue10_nt"
                                ,"t_tien_hangfree_nt", "t_tien_hang0_nt", "t_tien_hang5_nt", "t_tien_hang8_nt", "t_tien_hang10_nt"
                                ,"t_thanh_toanfree_nt", "t_thanh_toan0_nt", "t_thanh_toan5_nt", "t_thanh_toan8_nt", "t_thanh_toan10_nt","so_luong","tien2","tien_nt2","thue","thue_nt"};
                        string[] lst_fit = { "gia2", "gia_nt2", "tien2", "tien_nt2", "thue", "thue_nt" };
                        // With M_TT_AD_HDDT 2, each row's header totals and the detail amounts at
                        // the end of the list are negated. Columns in lst_fit are left alone when
                        // DBNull and written otherwise: tien2 DBNull stays DBNull, while t_tien2
                        // DBNull becomes 0 and 250 becomes -250.
                        if (StartUp.M_TT_AD_HDDT.Equals(2))//hddt gui am tham cha
                        {
                            foreach (string column in lst_str_col)
                            {
                                if (!lst_fit.Any(name => name == column)
                                    || r1[column] != DBNull.Value)
                                    r1[column] = -ParseDecimal(r1[column], 0);
                            }
                        }
                    }
                }
                // AcceptChanges then commits all of the table's edits at once.
                ds.Tables[table_name].AcceptChanges();
            }
        }
        /// <summary>
        /// Parses the trimmed string form. DBNull, whose string is empty, and any other value that
        /// doesn't parse come back as 0, because TryParse sets its out value on failure.
        /// </summary>
        static decimal ParseDecimal(object value, decimal defaultvalue)
        {
            decimal result = defaultvalue;
            decimal.TryParse(value.ToString().Trim(), out result);
            return result;
        }

        private void btnPDF_lt_Click(object sender, RoutedEventArgs e)
        {
            ExportPDT_LT();


        }

        /// <summary>
        /// Builds the name from ngay_ct as yyyyMMdd, then ma_qs and so_ct trimmed, joined by
        /// underscores, and passes it through SysFunc.DeleteSpecialCharacter. A DBNull ngay_ct
        /// makes Convert.ToDateTime throw InvalidCastException.
        /// </summary>
        public string GetFilePDFName(DataRow dr)
        {
            string file = "";

            file = string.Format(
                "{0}_{1}_{2}",
                Convert.ToDateTime(dr["ngay_ct"]).ToString("yyyyMMdd"),
                dr["ma_qs"].ToString().Trim(),
                dr["so_ct"].ToString().Trim());

            return LorlaNor.SysFunc.DeleteSpecialCharacter(StartupBase.SysObj, file);
        }

        /// <summary>
        /// Writes one PDF per listed voucher into a chosen folder. With M_IN_HOI_CK "1" it runs only
        /// when the user confirms; the window then closes in every case.
        /// Self-printed nd51 layouts ask for a login first, even when IsQLHD then refuses.
        /// </summary>
        public void ExportPDT_LT()
        {
            bool flag = false;
            string saveFolder = "";

            if (this.GridSearch.XGReport.ActiveRecord == null) return;
            DataRowView d1 = ((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView);
            string is_template = d1["mau_tu_in"].ToString();
            string nd51 = d1["nd51"].ToString();

            if (is_template == "1" && nd51 == "1")
            {
                FrmLogin f = new FrmLogin();
                f.ShowDialog();
                if (!f.IsLogined) return;
            }

            if (StartUp.IsQLHD && is_template == "1")
            { ExMessageBox.Show(3952, "Có chứng từ thuộc mẫu hóa đơn tự in, không xuất PDF liên tục được!", MessageBoxButton.OK, MessageBoxImage.Information); return; }
            // hoi_ck reads M_IN_HOI_CK through SysObj here, while BtnInLT_Click uses
            // StartUpTrans.M_IN_HOI_CK.
            bool hoi_ck = StartupBase.SysObj.GetOption("M_IN_HOI_CK").ToString() == "1";
            {
                if (!hoi_ck || ExMessageBox.Show(4002, "Có chắc chắn xuất PDF tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
                    {
                        System.Windows.Forms.DialogResult result = fbd.ShowDialog();


                        // Cancelling the folder dialog leaves flag false, so no open-folder
                        // question appears.
                        if (result == System.Windows.Forms.DialogResult.OK)
                        {
                            saveFolder = fbd.SelectedPath;
                            // Walks rows from index 1 up to the DsTrans row count. A voucher is
                            // skipped when its status is "3", or when its sd_hddt_yn is not "0"
                            // and its ma_dvcs differs from the first row of DmdvcsInfo.
                            for (int i = 1; i < StartUpTrans.DsTrans.Tables[0].Rows.Count; i++)
                            {
                                if (dsSource.Tables[0].Rows[i]["status"].ToString() == "3" ||
                                    (!dsSource.Tables[0].Rows[i]["sd_hddt_yn"].ToString().Equals("0") && !StartupBase.SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString().Trim().Equals(dsSource.Tables[0].Rows[i]["ma_dvcs"].ToString().Trim()))
                                    ) continue;
                                string stt_rec = dsSource.Tables[0].Rows[i]["stt_rec"].ToString();

                                string fileName = GetFilePDFName(dsSource.Tables[0].Rows[i]);

                                // IsSelectedInlt layouts export the list dataset built for this
                                // one stt_rec.
                                if (GridSearch.IsSelectedInlt)
                                {
                                    if (IsPhieuht()) this.GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, stt_rec);
                                    else LoadDsSourceLT(stt_rec);
                                    GridSearch.V_XuatPdf_LT(saveFolder, fileName, new WindowInteropHelper(this).Handle);
                                }
                                else
                                {
                                    /// tinh tax
                                    DataSet newds = new DataSet();
                                    // Clone copies only the schema. The voucher's header values
                                    // are added as a new row from ItemArray, so dsSource's own row
                                    // stays where it is.
                                    DataTable table_ph = this.dsSource.Tables[0].Clone();

                                    DataRow row_ph = this.dsSource.Tables[0].Rows[i];

                                    table_ph.Rows.Add(row_ph.ItemArray);
                                    table_ph.TableName = "TablePH";

                                    // This RowFilter is set on dsSource's own detail view, which
                                    // stays on the last exported voucher. ToTable copies the
                                    // filtered rows in that view's sort order.
                                    DataView view = this.dsSource.Tables[1].DefaultView;
                                    view.RowFilter = "stt_rec= '" + stt_rec + "'";
                                    DataTable table_ct = view.ToTable();
                                    table_ct.TableName = "TableCT";




                                    table_ph.DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                                    table_ct.DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                                    table_ct.DefaultView.Sort = "stt_rec0";
                                    newds.Tables.Add(table_ph);
                                    // stt is renumbered 1..n in row order when the column exists.
                                    for (int i1 = 0; i1 < table_ct.Rows.Count; i1++)
                                    {
                                        if (table_ct.Columns.Contains("stt"))
                                        {
                                            table_ct.Rows[i1]["stt"] = i1 + 1;
                                        }
                                    }
                                    table_ct.AcceptChanges();
                                    newds.Tables.Add(table_ct);

                                    // Prepares the new dataset the same way as the constructor,
                                    // with GetDmnt, the info, tax-number and format tables,
                                    // UpdateEmptyTaxCode, GopDong90 and CalTax. It then applies
                                    // hddt(newds) and InsertSubRow2 before binding the dataset for
                                    // V_XuatPdf_LT.
                                    StartUp.GetDmnt(newds);
                                    newds.Tables.Add(CreateTableInfo().Copy());
                                    newds.Tables.Add(CreateTableMST(StartUp.M_MA_THUE, "TableMST_NB").Copy());
                                    newds.Tables.Add(CreateTableMST(newds.Tables["TablePH"].Rows[0]["ma_so_thue"].ToString().TrimEnd(), "TableMST_NM").Copy());
                                    CreateFormatMoney(newds);

                                    UpdateEmptyTaxCode(newds);
                                    GopDong90(newds);

                                    FrmArcthd5Hddt.CalTax(newds.Tables[0], newds.Tables[1]);
                                    hddt(newds);

                                    newds = InsertSubRow2(newds);

                                    GridSearch.DSource = newds;
                                    var hwnd = new WindowInteropHelper(this).Handle;
                                    GridSearch.V_XuatPdf_LT(saveFolder, fileName, hwnd);
                                }
                            }
                            // flag is set once the loop ends, even when every voucher was skipped.
                            flag = true;
                        }


                    }

                }
                if (flag)
                {
                    // Answering Yes hands saveFolder to Process.Start.
                    if (JalroTra.ExMessageBox.Show(3901, "Chương trình đã thực hiện xong, có muốn mở thư mục chứa tệp PDF?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.Yes) Process.Start(saveFolder);
                }
                this.Close();
            }
        }

        /// <summary>
        /// Previews all listed vouchers together with V_XemLT. VcIn layouts build the data from
        /// DsTrans, and all other layouts build it through LoadDsSourceLT from dsSource.
        /// </summary>
        private void BtnXemLT_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null) return;

            if (IsPhieuht())
            {
                GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, StartUp.GetSttList(StartUpTrans.DsTrans));
                GridSearch.V_XemLT(StartUpTrans.Ma_ct);
            }
            else
            {
                LoadDsSourceLT(StartUp.GetSttList(dsSource));
                GridSearch.V_XemLT(StartUpTrans.Ma_ct);
            }
        }
        /// <summary>
        /// Builds the list dataset from dsSource for the given stt_rec list and binds it to
        /// GridSearch first, so the edits below act on the bound dataset. so_ct_goc from txtctu0
        /// goes to the first row that dsSource's header filter shows.
        /// </summary>
        void LoadDsSourceLT(string strlist)
        {
            this.GridSearch.DSource = StartUp.GetDsSourceLT(this.dsSource, strlist);
            UpdateDataXemLT(GridSearch.DSource);
            string table_name = "";
            // The header table is "Table" when the dataset has one, and "TablePH" otherwise.
            table_name = GridSearch.DSource.Tables.Contains("Table") ? "Table" : "TablePH";
            GridSearch.DSource.Tables[table_name].DefaultView.RowFilter = dsSource.Tables[table_name].DefaultView.RowFilter;
            GridSearch.DSource.Tables[table_name].DefaultView[0]["so_ct_goc"] = this.txtctu0.Value;
            // InsertSubRowLT is given the index of the last table in the dataset.
            GridSearch.InsertSubRowLT(StartUpTrans.Ma_ct, GridSearch.DSource.Tables.Count - 1);

            // hddtLT then works on "table1", the same table UpdateDataXemLT prepared.
            hddtLT(GridSearch.DSource, "table1");

            StartUpTrans.SetPhIn(DataContext as DataTable);
        }
        /// <summary>
        /// A layout counts as VcIn when its trimmed nhom_bc equals "VcIn". Such layouts build their
        /// list data with StartUp.GetDsSourceHTLT from DsTrans.
        /// </summary>
        bool IsPhieuht()
        {
            DataRecord r = (DataRecord)GridSearch.XGReport.ActiveRecord;
            DataRowView r1 = r.DataItem as DataRowView;
            string p = r1["nhom_bc"].ToString().Trim();
            return p == "VcIn";
        }

        /// <summary>
        /// Returns at once when FormatsTable already exists, so repeated calls on one dataset add
        /// it only once. Otherwise it adds one row holding StartUp.M_IP_TIEN and M_IP_TIEN_NT.
        /// </summary>
        public void CreateFormatMoney(DataSet ds)
        {
            if (ds.Tables.Contains("FormatsTable")) return;
            ds.Tables.Add(new System.Data.DataTable("FormatsTable"));
            ds.Tables["FormatsTable"].Columns.Add(new System.Data.DataColumn("M_IP_TIEN"));
            ds.Tables["FormatsTable"].Columns.Add(new System.Data.DataColumn("M_IP_TIEN_NT"));
            System.Data.DataRow row = ds.Tables["FormatsTable"].NewRow();
            row["M_IP_TIEN"] = StartUp.M_IP_TIEN;
            row["M_IP_TIEN_NT"] = StartUp.M_IP_TIEN_NT;
            ds.Tables["FormatsTable"].Rows.Add(row);
        }
        /// <summary>
        /// Replaces each voucher's ma_loai "90" detail rows with one row holding their summed tien2
        /// and tien_nt2; the new row's other columns take their defaults. Example: two 90 rows with
        /// tien2 100 and 50 become one row with tien2 150. Headers with a blank stt_rec are
        /// skipped.
        /// </summary>
        public static void GopDong90(System.Data.DataSet ds)
        {
            foreach (System.Data.DataRow row in ds.Tables["TablePH"].Rows)
            {
                string stt_rec = (row as System.Data.DataRow)["stt_rec"].ToString().Trim();
                if (string.IsNullOrEmpty(stt_rec)) continue;

                var rows = ds.Tables["TableCT"].AsEnumerable().Where(x => x["ma_loai"].ToString().Trim() == "90" && x["stt_rec"].ToString().Trim() == stt_rec);
                if (rows.Count() == 0) continue;

                System.Data.DataRow row_demand = ds.Tables["TableCT"].NewRow();
                row_demand["stt_rec"] = stt_rec;
                // The new stt_rec0 is the voucher's largest stt_rec0 string plus "1". For example
                // "003" gives "0031", which sorts after "003" in the stt_rec0 view order.
                row_demand["stt_rec0"] = ds.Tables["TableCT"].AsEnumerable().Where(x => x["stt_rec"].ToString().Trim() == stt_rec).Max(x => x["stt_rec0"].ToString()) + "1";
                row_demand["ma_loai"] = "90";
                row_demand["tien2"] = rows.Sum(x => ParseDecimal(x["tien2"], 0));
                row_demand["tien_nt2"] = rows.Sum(x => ParseDecimal(x["tien_nt2"], 0));

                // rows is a lazy query that runs again on each access. After each Remove,
                // ElementAt(0) is the next remaining 90 row, so the loop removes count rows in
                // all.
                int count = rows.Count();
                for (int i = 0; i < count; i++)
                    ds.Tables["TableCT"].Rows.Remove(rows.ElementAt(0));
                ds.Tables["TableCT"].Rows.Add(row_demand);
            }
            // AcceptChanges marks the added row, and every other pending edit in TableCT, as
            // unchanged.
            ds.Tables["TableCT"].AcceptChanges();
        }
        /// <summary>
        /// Trước khi in, các dòng chi tiết (trừ loại 90) có mã thuế trống thì gán "KT"
        /// </summary>
        /// <param name="ds"></param>
        public static void UpdateEmptyTaxCode(System.Data.DataSet ds)
        {
            var rowCts = ds.Tables["TableCT"].Rows;
            for (int i = 0; i < rowCts.Count; i++)
            {
                if (rowCts[i]["ma_loai"].ToString().Trim() == "90")
                {
                    continue;
                }
                // Trim makes whitespace-only codes count as empty, so they also become "KT".
                if (string.IsNullOrEmpty(rowCts[i]["ma_thue_i"].ToString().Trim()))
                    rowCts[i]["ma_thue_i"] = "KT";
            }
        }
    }
}

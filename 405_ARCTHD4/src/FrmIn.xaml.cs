/*
 * Builds the data for printing a sales invoice voucher and drives the report grid's preview, print
 * and PDF export, for one voucher or for a run of vouchers. The constructor copies
 * StartUpTrans.DsTrans into dsSource, adds print-only columns and one-row helper tables, filters
 * both views to the current voucher and binds the result to GridSearch. Form_Loaded then binds a
 * print-settings row, and activating a report in the grid sets the copy count and whether
 * continuous preview is allowed. Each button rewrites ban_sao, so_lien and related header fields
 * in dsSource before every GridSearch call, so the filtered DefaultView[0] of dsSource is the
 * state they all share.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using SmVoucherLib;

namespace ARCTHD4
{
    /// <summary>
    /// Interaction logic for FrmIn.xaml
    /// </summary>
    public partial class FrmIn : Form
    {
        /// <summary>
        /// Private copy of the transaction data. Tables 0 and 1 become TablePH and TableCT, and
        /// helper tables are appended after them. Nearly every method reads or writes
        /// DefaultView[0], so the RowFilter on its views decides which voucher they all act on;
        /// BtnInLT_Click moves that filter from voucher to voucher and sets it back at the end.
        /// </summary>
        private DataSet dsSource = new DataSet();
        /// <summary>
        /// Constructor argument. It picks where the report group name comes from and, in
        /// Form_Loaded, whether the copy count is read from the voucher's so_lien_hd.
        /// </summary>
        bool IsND51;
        /// <summary>
        /// Set the first time the parameterless hddt() negates amounts, and not cleared afterwards.
        /// The hddt(DataSet) overload does not look at it, because ExportPDT_LT hands that overload
        /// a DataSet built fresh for each voucher.
        /// </summary>
        bool daDoiDau;
        /// <summary>
        /// Needs StartUpTrans.DsTrans with at least one row in its Tables[0] default view, the
        /// current voucher. Several lines read DefaultView[0] of that view or of dsSource, and a
        /// DataView indexer throws IndexOutOfRangeException when the view is empty.
        /// </summary>
        public FrmIn(bool isND51)
        {
            InitializeComponent();
            IsND51 = isND51;
            if (isND51)
            {
                // With isND51 the report group is named by the current voucher's ma_file column,
                // and the default filter hides reports whose name starts with either of the two
                // listed prefixes. Otherwise the group comes from the command's rep_file entry.
                GridSearch.ReportGroupName = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_file"].ToString();
                GridSearch.DefaultFilter = "report not like 'SOCTHDA_GTGT_XKho%' and report not like 'SOCTHDA_GTGT_HT_EI%'";
            }
            else
                GridSearch.ReportGroupName = StartUpTrans.CommandInfo["rep_file"].ToString();
            // Activating a record re-derives the copy count and the continuous-preview button each
            // time the user picks another report. A double-click in the report list runs the same
            // path as the preview button.
            GridSearch.XGReport.RecordActivated += new EventHandler<Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs>(XGReport_RecordActivated);
            GridSearch.ReportPreviewMouseDoubleClick += GridSearch_ReportPreviewMouseDoubleClick;
            string m_view_lt = StartupBase.SysObj.GetOption("M_VIEW_LT").ToString().Trim();
            // Option M_VIEW_LT equal to "0" hides the continuous-preview button by giving its grid
            // column zero width, shrinks the window to 760 and keeps Tab from landing on the
            // hidden button. Any other value leaves the layout as designed.
            if (m_view_lt.Equals("0"))
            {
                frmIn.Width = 760;
                BtnList.ColumnDefinitions[3].Width = new GridLength(0);
                BtnXemLT.IsTabStop = false;
            }
            // DataSet.Copy duplicates schema and rows, so the columns added below, the sign
            // changes in hddt and the row merging in GopDong90 all stay out of
            // StartUpTrans.DsTrans.
            dsSource = StartUpTrans.DsTrans.Copy();
            StartUp.GetDmnt(dsSource);
            // Print-only header columns: so_lien is the copy number written before each print
            // pass, so_ct_goc takes the value typed in txtctu0, and ban_sao holds either the copy
            // caption or an empty string.
            DataColumn col = new DataColumn("so_lien", typeof(int))
            {
                DefaultValue = 1
            };
            dsSource.Tables[0].Columns.Add(col);
            col = new DataColumn("so_ct_goc", typeof(int))
            {
                DefaultValue = 0
            };
            dsSource.Tables[0].Columns.Add(col);
            col = new DataColumn("ban_sao", typeof(string))
            {
                DefaultValue = ""
            };
            dsSource.Tables[0].Columns.Add(col);
            // Detail columns filled by InsertSubRow. The empty default of stt is what its stt <>
            // '' test relies on to tell that the lines are not numbered yet.
            col = new DataColumn("stt", typeof(string))
            {
                DefaultValue = ""
            };
            dsSource.Tables[1].Columns.Add(col);
            col = new DataColumn("ma_vt", typeof(string))
            {
                DefaultValue = ""
            };
            dsSource.Tables[1].Columns.Add(col);
            // Columns.Add throws DuplicateNameException for a name that is already present, so
            // ten_vt is added only when the source data lacks it.
            if (!dsSource.Tables[1].Columns.Contains("ten_vt"))
            {
                col = new DataColumn("ten_vt", typeof(string))
                {
                    DefaultValue = ""
                };
                dsSource.Tables[1].Columns.Add(col);
            }
            // Both views are narrowed to the current voucher's stt_rec, and the lines are sorted
            // by stt_rec0 as strings. The filters must be in place before the buyer's tax code is
            // read below, because that read takes DefaultView[0] of the header.
            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"] + "'";
            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"] + "'";
            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
            // hddt, GopDong90, UpdateEmptyTaxCode and ExportPDT_LT look the tables up by these
            // names.
            dsSource.Tables[0].TableName = "TablePH";
            dsSource.Tables[1].TableName = "TableCT";
            // TableInfo carries the company details. TableMST_NB splits the company's own tax code
            // into single characters, and TableMST_NM does the same for the buyer's code taken
            // from the current header row.
            dsSource.Tables.Add(CreateTableInfo().Copy());
            dsSource.Tables.Add(CreateTableMST(StartUp.M_MA_THUE, "TableMST_NB").Copy());
            dsSource.Tables.Add(CreateTableMST(dsSource.Tables["TablePH"].DefaultView[0]["ma_so_thue"].ToString().TrimEnd(), "TableMST_NM").Copy());
            // Order matters here. The money formats table is added once, blank line tax codes get
            // a value, type 90 lines are merged into one, and only then are taxes computed, so
            // CalTax sees the merged lines.
            CreateFormatMoney(dsSource);
            UpdateEmptyTaxCode(dsSource);
            GopDong90(dsSource);
            FrmArcthd1.CalTax(dsSource.Tables[0], dsSource.Tables[1]);
            // Binding happens after all preparation, so the grid receives the finished DataSet.
            // The export button caption is read from M_EXPORT_SIGN through GetSysVar when M_LAN is
            // "V" and through GetSysVar2 otherwise.
            GridSearch.DSource = dsSource;
            if (StartUpTrans.M_LAN.Equals("V"))
                btnExport.Content = StartupBase.SysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            else
                btnExport.Content = StartupBase.SysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
        }
        /// <summary>
        /// Applied to the continuous DataSet from GetDsSourceLT. For every row of its table1 the
        /// after-discount totals are set to t_tien2 and t_tien_nt2, as InsertSubRow does for one
        /// voucher, and CalTax2 then runs on that table. It needs a table named table1 that has
        /// both total columns.
        /// </summary>
        void UpdateDataXemLT(DataSet ds)
        {
            DataTable dt = ds.Tables["table1"];
            foreach (DataRow dr in dt.Rows)
            {
                dr["t_tien_sau_ck_nt"] = dr["t_tien_nt2"];
                dr["t_tien_sau_ck"] = dr["t_tien2"];
                dr["so_seri"] = dr["so_seri"];
            }
            FrmArcthd1.CalTax2(dt);
        }
        /// <summary>
        /// Returns a one-row table whose values come only from each column's DefaultValue. The row
        /// is created after all columns exist, so it picks up every default. Values are read from
        /// StartUp and the system settings at call time, and M_CUC_THUE is upper-cased.
        /// </summary>
        private DataTable CreateTableInfo()
        {
            DataTable dt = new DataTable();
            dt.TableName = "TableInfo";
            DataColumn col = new DataColumn("M_PHONE", typeof(string))
            {
                DefaultValue = StartUp.M_PHONE
            };
            dt.Columns.Add(col);

            col = new DataColumn("M_MST", typeof(string))
            {
                DefaultValue = StartUp.M_MA_THUE
            };
            dt.Columns.Add(col);

            col = new DataColumn("M_Ten_CTY", typeof(string))
            {
                DefaultValue = StartupBase.SysObj.GetSysVar("M_Ten_CTY").ToString()
            };
            dt.Columns.Add(col);

            col = new DataColumn("M_DIA_CHI", typeof(string))
            {
                DefaultValue = StartupBase.SysObj.GetSysVar("M_DIA_CHI").ToString()
            };
            dt.Columns.Add(col);

            col = new DataColumn("M_TK_NH", typeof(string))
            {
                DefaultValue = StartupBase.SysObj.GetOption("M_TK_NH").ToString()
            };
            dt.Columns.Add(col);

            col = new DataColumn("M_CUC_THUE", typeof(string))
            {
                DefaultValue = StartupBase.SysObj.GetOption("M_CUC_THUE").ToString().ToUpper()
            };
            dt.Columns.Add(col);

            DataRow dr = dt.NewRow();
            dt.Rows.Add(dr);
            return dt;
        }

        /// <summary>
        /// Spreads a tax code over columns m1, m2 and so on, one character each, and pads with
        /// empty columns up to m14. Example: "12345" gives m1 "1" through m5 "5", with m6 to m14
        /// empty. An empty code gives fourteen empty columns, and a code longer than fourteen
        /// characters gets one column per character and no padding. Like CreateTableInfo, it
        /// returns one row holding the defaults.
        /// </summary>
        private DataTable CreateTableMST(string ma_so_thue, string tablename)
        {
            DataTable dt = new DataTable();
            dt.TableName = tablename;
            int i = ma_so_thue.Length;
            // k is declared outside the for loop so the padding loop continues the numbering where
            // the characters stopped.
            int k = -1;
            DataColumn col = null;
            for (k = 0; k < i; k++)
            {
                col = new DataColumn("m" + (k + 1).ToString(), typeof(string))
                {
                    DefaultValue = ma_so_thue.Substring(k, 1)
                };
                dt.Columns.Add(col);
            }
            while (k < 14)
            {
                col = new DataColumn("m" + (k + 1).ToString(), typeof(string))
                {
                    DefaultValue = ""
                };
                dt.Columns.Add(col);
                k++;
            }
            DataRow dr = dt.NewRow();
            dt.Rows.Add(dr);
            return dt;
        }
        /// <summary>
        /// Binds the print-settings table from GetPhIn as DataContext. When that table has no row,
        /// one is created for the current voucher with so01 set to 0, so02 set to the voucher
        /// type's so_lien (1 when that is DBNull), and the payment method.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The payment method box stays hidden, but its text still feeds ht_tt in dsSource on
            // print and preview, and when the box loses focus.
            txtHt_tt.Visibility = Visibility.Collapsed;
            tblHt_tt.Visibility = Visibility.Collapsed;
            txtHt_tt.Text = FrmArcthd1.hinhthuc_tt;
            txtHt_tt.Text = FrmArcthd1.hinhthuc_tt;

            DataTable tab1 = StartUpTrans.GetPhIn();
            if (tab1.Rows.Count == 0)
            {
                DataRow dr = tab1.NewRow();
                dr["ma_ct"] = StartUpTrans.Ma_ct;
                dr["stt_rec"] = dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                dr["so01"] = 0;
                dr["so02"] = StartUpTrans.DmctInfo["so_lien"] == DBNull.Value ? 1 : StartUpTrans.DmctInfo["so_lien"];
                dr["ht_tt"] = FrmArcthd1.hinhthuc_tt;
                tab1.Rows.Add(dr);
            }
            // This block also runs for a row that was just added, so so02 ends up as set here.
            // With IsND51 and from_dmqs in qsResult not equal to "1", it takes the voucher's
            // so_lien_hd; otherwise it takes the voucher type's so_lien.
            if (tab1.Rows.Count == 1)
            {
                DataRow dr = tab1.Rows[0];
                if (IsND51 && !StartUp.qsResult["from_dmqs"].ToString().Equals("1"))
                    dr["so02"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"].ToString().Trim();
                else
                    dr["so02"] = StartUpTrans.DmctInfo["so_lien"];

                dr["ht_tt"] = FrmArcthd1.hinhthuc_tt;
            }
            // SetPhIn later receives this same table back through DataContext after a print or
            // preview.
            DataContext = tab1;
            txtctu0.Focus();
        }
        /// <summary>
        /// Ignores anything that is not a data record, such as group rows. The continuous-preview
        /// button is enabled only when the report's is_rptlt parses to 1. ToInt is passed 0, so
        /// empty or DBNull text leaves the button disabled.
        /// </summary>
        void XGReport_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null || GridSearch.XGReport.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                return;
            DataRowView dv = ((DataRecord)GridSearch.XGReport.ActiveRecord).DataItem as DataRowView;
            string _nd51 = dv["nd51"].ToString();
            BtnXemLT.IsEnabled = ToInt(dv["is_rptlt"], 0) == 1;
            //Cập nhật số liên
            if (_nd51 == "1" && !StartUp.qsResult["from_dmqs"].ToString().Equals("1")) //HDDT
            {
                // For an nd51 report outside the from_dmqs case, the copy count is fixed to the
                // voucher's so_lien_hd and the box is locked.
                txtlien.IsReadOnly = true;
                txtlien.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"].ToString().Trim();
            }
            else //HDTV
            {
                // For other reports, the copy count starts from the voucher type's so_lien and
                // stays editable.
                txtlien.IsReadOnly = false;
                txtlien.Text = StartUpTrans.DmctInfo["so_lien"].ToString().Trim();
            }
        }
        /// <summary>
        /// Trims the text before parsing, so " 1 " reads as 1. A DBNull cell turns into empty text.
        /// </summary>
        private int ToInt(object value, int defaultvalue)
        {
            int i = defaultvalue;
            int.TryParse(value.ToString().Trim(), out i);
            return i;
        }
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the dialog without printing or saving the print settings.
            if (e.Key == Key.Escape)
                base.Close();
        }
        /// <summary>
        /// Prints the current voucher. When the grid's continuous option is selected, the
        /// continuous data for this one stt_rec is loaded and printed in a single call. Otherwise
        /// the voucher is printed in rp passes, each with its own copy number and copy caption. The
        /// form closes afterwards, even when no copy count was entered.
        /// </summary>
        private void BtnIn_Click(object sender, RoutedEventArgs e)
        {
            // Without a chosen report, nothing happens and the form stays open.
            if (GridSearch.XGReport.ActiveRecord == null) return;
            string Stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            if (GridSearch.IsSelectedInlt)
            {

                if (IsPhieuht())
                    GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, Stt_rec);
                else
                    LoadDsSourceLT(Stt_rec);

                GridSearch.V_In(1);
                base.Close();
            }
            else
            {
                DataRowView dv = ((DataRecord)GridSearch.XGReport.ActiveRecord).DataItem as DataRowView;
                hddt();
                if (txtlien.Value != null)
                {
                    // A self-printed e-invoice layout (mau_tu_in and nd51 both "1") whose print
                    // count is not "0" needs a login before it is printed again. Cancelling the
                    // login returns with the form still open.
                    if (dv["mau_tu_in"].ToString() == "1" && dv["nd51"].ToString() == "1")
                        if (!StartUpTrans.GetSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToString().Equals("0"))
                        {
                            FrmLogin login = new FrmLogin();
                            login.ShowDialog();
                            if (!login.IsLogined) return;
                        }
                    dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                    // Convert.ToInt16 throws FormatException when the copy count text is not a
                    // number.
                    dsSource.Tables[0].DefaultView[0]["so_lien"] = Convert.ToInt16(txtlien.Text);
                    dsSource.Tables[0].DefaultView[0]["ht_tt"] = txtHt_tt.Text;
                    int dem = 1;
                    int so_lien_hd = 0, so_lien_xac_minh = 0;
                    // so_lien_ht comes from GetSo_lien for this report and voucher. so_lien_hd and
                    // so_lien_xac_minh stay 0 when their text does not parse.
                    int so_lien_ht = Convert.ToInt32(StartUpTrans.GetSo_lien((DataRecord)GridSearch.XGReport.ActiveRecord, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()));
                    int.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString(), out so_lien_hd);
                    int.TryParse(StartUpTrans.DmctInfo["so_lien_xac_minh"].ToString(), out so_lien_xac_minh);
                    // When so_lien_ht exceeds so_lien_hd, every pass below prints the copy
                    // caption, because the loop rewrites ban_sao only when so_lien_ht <=
                    // so_lien_hd.
                    if (so_lien_ht > so_lien_hd)
                        dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";

                    // A voucher with an earlier print count of 1 or more is marked as a copy.
                    // TablePH is Tables[0], so this is the same row the loop writes.
                    int sl_in_1 = Convert.ToInt16(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"]);
                    if (sl_in_1 >= 1)
                        dsSource.Tables["TablePH"].DefaultView[0]["ban_sao"] = "BẢN SAO";

                    // Number of print passes: the requested copy count divided by the report's
                    // so_lien cell, rounded up. Example: a copy count of 3 with a report so_lien
                    // of 2 gives Ceiling(1.5) = 2 passes.
                    int rp = Convert.ToInt16(
                        Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble(((DataRecord)GridSearch.XGReport.ActiveRecord).Cells["so_lien"].Value)));
                    // For reports that are not nd51, the cycle length becomes the pass count, so
                    // the copy numbers run from 1 to rp.
                    if ((((DataRecord)GridSearch.XGReport.ActiveRecord).DataItem as DataRowView)["nd51"].ToString() != "1") //So lien hddt khac
                        so_lien_hd = rp;
                    while (dem <= rp)
                    {
                        // Example with so_lien_ht 1, so_lien_hd 3, no earlier prints and rp 3:
                        // pass 1 gets the copy caption, and passes 2 and 3 get an empty one. Any
                        // earlier print (sl_in_1 >= 1) puts the caption on every pass.
                        if (so_lien_ht <= so_lien_hd)
                        {
                            if (dem > so_lien_ht && dem <= so_lien_hd && sl_in_1 < 1)
                                dsSource.Tables[0].DefaultView[0]["ban_sao"] = "";
                            else
                                dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                        }
                        // The copy number cycles through 1 to so_lien_hd, and an exact multiple
                        // maps to so_lien_hd itself. With so_lien_hd 3, passes 1, 2, 3 and 4 get
                        // 1, 2, 3 and 1. A so_lien_hd of 0 writes 0 rather than taking a remainder
                        // by zero.
                        dsSource.Tables[0].DefaultView[0]["so_lien"] = (so_lien_hd == 0 || dem % so_lien_hd == 0 ? so_lien_hd : dem % so_lien_hd);
                        // InsertSubRow numbers the lines only on the first pass, because stt is
                        // filled from then on.
                        InsertSubRow();
                        // The second argument is true only for passes numbered up to
                        // so_lien_xac_minh that print without the copy caption. In the trace above
                        // with so_lien_xac_minh 2, only pass 2 gets true.
                        GridSearch.V_In(1, so_lien_xac_minh >= dem && string.IsNullOrEmpty(dsSource.Tables[0].DefaultView[0]["ban_sao"].ToString()));
                        dem++;
                    }
                    // For nd51 reports, PrintSuccess is checked once after the loop. When it is
                    // set, the print count is stored with the report id and the copy count, and
                    // sl_in in DsTrans is refreshed so the next print reads the stored count.
                    if ((((DataRecord)GridSearch.XGReport.ActiveRecord).DataItem as DataRowView)["nd51"].ToString() == "1")
                        if (GridSearch.PrintSuccess)
                        {
                            StartUpTrans.UpdateSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString(), (((DataRecord)GridSearch.XGReport.ActiveRecord).DataItem as DataRowView)["id"].ToString(), txtlien.Text);
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"] = StartUpTrans.GetSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToString();
                        }
                    // Saves the bound print-settings table.
                    StartUpTrans.SetPhIn(DataContext as DataTable);
                }
                base.Close();
            }
        }

        /// <summary>
        /// Prepares the current voucher of dsSource for the report and then hands off to
        /// GridSearch.InsertSubRow. The after-discount totals are reset on every call. The line
        /// numbering, the blank ma_vt, ten_vt from dien_giaii and the header thue_suat from the
        /// first line's thue_suati happen only while no visible line has stt set, so repeated calls
        /// for each print pass leave them alone.
        /// </summary>
        private void InsertSubRow()
        {
            dsSource.Tables[0].DefaultView[0]["t_tien_sau_ck_nt"] = dsSource.Tables[0].DefaultView[0]["t_tien_nt2"];
            dsSource.Tables[0].DefaultView[0]["t_tien_sau_ck"] = dsSource.Tables[0].DefaultView[0]["t_tien2"];
            dsSource.Tables[0].DefaultView[0]["so_seri"] = dsSource.Tables[0].DefaultView[0]["so_seri"];
            int k = 1;
            // ToTable copies only the filtered lines, so lines of other vouchers that were
            // numbered in an earlier pass of a run do not block numbering here.
            if (dsSource.Tables[1].DefaultView.ToTable().Select("stt <> ''").Count() == 0) // neu chua duoc tao trong store
            {
                // Needs at least one detail line in the view, because DefaultView[0] throws on an
                // empty view.
                dsSource.Tables[0].DefaultView[0]["thue_suat"] = dsSource.Tables[1].DefaultView[0]["thue_suati"];
                k = 1;
                foreach (DataRowView dv in dsSource.Tables[1].DefaultView)
                {
                    // k is written into a string column, so the lines read "1", "2" and so on in
                    // stt_rec0 order.
                    dv["stt"] = k;
                    dv["ma_vt"] = "";
                    dv["ten_vt"] = dv["dien_giaii"].ToString().Trim();
                    k++;
                }
            }
            GridSearch.InsertSubRow(StartUpTrans.Ma_ct, 1);
        }
        /// <summary>
        /// Unconditional variant of InsertSubRow for a standalone per-voucher DataSet. It renumbers
        /// and rewrites every line on each call, binds dsInput to the grid before
        /// GridSearch.InsertSubRow runs, and returns the same instance.
        /// </summary>
        private DataSet InsertSubRow2(DataSet dsInput)
        {
            dsInput.Tables[0].DefaultView[0]["t_tien_sau_ck_nt"] = dsInput.Tables[0].DefaultView[0]["t_tien_nt2"];
            dsInput.Tables[0].DefaultView[0]["t_tien_sau_ck"] = dsInput.Tables[0].DefaultView[0]["t_tien2"];
            dsInput.Tables[0].DefaultView[0]["so_seri"] = dsInput.Tables[0].DefaultView[0]["so_seri"];
            int k = 1;
            dsInput.Tables[0].DefaultView[0]["thue_suat"] = dsInput.Tables[1].DefaultView[0]["thue_suati"];
            k = 1;
            foreach (DataRowView dv in dsInput.Tables[1].DefaultView)
            {
                dv["stt"] = k;
                dv["ma_vt"] = "";
                dv["ten_vt"] = dv["dien_giaii"].ToString().Trim();
                k++;
            }
            GridSearch.DSource = dsInput;
            GridSearch.InsertSubRow(StartUpTrans.Ma_ct, 1);
            return dsInput;
        }
        /// <summary>
        /// Prints a run of vouchers. With the continuous option selected, everything goes to one
        /// print call. Otherwise each voucher row from index 1 is filtered into dsSource and
        /// printed in rp passes, using the same copy rules as BtnIn_Click.
        /// </summary>
        private void BtnInLT_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null) return;
            DataRowView dv = ((DataRecord)GridSearch.XGReport.ActiveRecord).DataItem as DataRowView;
            string nd51 = dv["nd51"].ToString();
            string mau_tu_in = dv["mau_tu_in"].ToString();
            // When StartUp.IsQLHD is set, a self-printed layout (mau_tu_in "1") cannot be printed
            // in a run, and a message is shown instead.
            if (StartUp.IsQLHD && mau_tu_in == "1")
            {
                ExMessageBox.Show(470, "Có chứng từ thuộc mẫu hóa đơn tự in, không in liên tục được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // With M_IN_HOI_CK equal to 1 the user must confirm first, and the default button is
            // No.
            if (StartUpTrans.M_IN_HOI_CK == 1)
                if (ExMessageBox.Show(940, "Có chắc chắn in tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo,
                    MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return;

            if (GridSearch.IsSelectedInlt) // in nhieu chung tu
            {
                // For VcIn reports the stt_rec list is taken from DsTrans; for the others it comes
                // from dsSource.
                string strSttRec = StartUp.GetSttList(StartUpTrans.DsTrans);

                if (IsPhieuht())
                    GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, strSttRec);
                else
                    LoadDsSourceLT(StartUp.GetSttList(dsSource));
                GridSearch.V_In(1);
                base.Close();
            }
            else // in 1 phieu
            {

                if (txtlien.Value != null)
                {
                    if (mau_tu_in == "1" && nd51 == "1")
                        if (!StartUpTrans.GetSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToString().Equals("0"))
                        {
                            FrmLogin login = new FrmLogin();
                            login.ShowDialog();
                            if (!login.IsLogined) return;
                            dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                        }
                    // Row index of the voucher shown on the main form. It is used after the loop
                    // to put both DataSets' filters back on that voucher.
                    int r = FrmArcthd1.iRow;
                    int i = 1, sl_in_1 = 0;
                    // li1 gets one so_lien_ht per voucher on its first pass, before the status
                    // check. This keeps li1[j - 1] aligned with j even when vouchers with status
                    // "3" are skipped.
                    List<int> li1 = new List<int>();
                    int so_lien_xac_minh = 0;
                    int.TryParse(StartUpTrans.DmctInfo["so_lien_xac_minh"].ToString(), out so_lien_xac_minh);
                    int rp = Convert.ToInt16(
                        Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble(((DataRecord)GridSearch.XGReport.ActiveRecord).Cells["so_lien"].Value)));
                    // The bound comes from DsTrans while the rows read are dsSource's.
                    // dsSource.Tables[0] is a copy of DsTrans.Tables[0] made in the constructor,
                    // so both have the same rows. Row 0 is skipped.
                    for (int j = 1; j < StartUpTrans.DsTrans.Tables[0].Rows.Count; j++)
                    {
                        // The pass counter restarts for each voucher. rp is the same for all
                        // vouchers because it comes from the report, not the voucher.
                        i = 1;
                        while (i <= rp)
                        {
                            // Each pass re-filters both views to voucher j, so every
                            // DefaultView[0] access, InsertSubRow and the report call below act on
                            // that voucher.
                            var stt = dsSource.Tables[0].Rows[j]["stt_rec"].ToString();
                            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec = '" + stt + "'";
                            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec = '" + stt + "'";
                            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
                            if (i == 1)
                            {
                                li1.Add(Convert.ToInt32(StartUpTrans.GetSo_lien((DataRecord)GridSearch.XGReport.ActiveRecord, dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString())));
                            }
                            // Vouchers with status "3" print nothing, but their passes still count
                            // up to rp.
                            if (dsSource.Tables[0].DefaultView[0]["status"].ToString() != "3")
                            {
                                int so_lien_ht = li1[j - 1];
                                int so_lien_hd = 0;
                                int.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString(), out so_lien_hd);
                                if ((((DataRecord)GridSearch.XGReport.ActiveRecord).DataItem as DataRowView)["nd51"].ToString() != "1")
                                    so_lien_hd = rp;
                                //phan loi phieu tu in (khong xem dc nhung in dc) theo stt_rec cua tung phieu, doc o lan in dau
                                if (i == 1)
                                    sl_in_1 = Convert.ToInt16(StartUpTrans.DsTrans.Tables[0].Rows[j]["sl_in"]);
                                // sl_in_1 is read from DsTrans on the first pass only. A count
                                // written back after pass 1 therefore does not turn the later
                                // passes of the same voucher into copies.
                                if (sl_in_1 >= 1)
                                    dsSource.Tables["TablePH"].DefaultView[0]["ban_sao"] = "BẢN SAO";
                                //--End phan loi phieu tu in
                                if (so_lien_ht > so_lien_hd)
                                    dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                                else
                                {
                                    // This is the same rule as the single print. If so_lien_ht
                                    // exceeds so_lien_hd, every pass is a copy. Otherwise, passes
                                    // after so_lien_ht and up to so_lien_hd print without the
                                    // caption, unless the voucher was printed before.
                                    if (i > so_lien_ht && i <= so_lien_hd && sl_in_1 < 1)
                                        dsSource.Tables[0].DefaultView[0]["ban_sao"] = "";
                                    else
                                        dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                                }
                                dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                                // Cycles from 1 to so_lien_hd as in BtnIn_Click. With so_lien_hd 2
                                // and rp 3, the passes get 1, 2 and 1.
                                dsSource.Tables[0].DefaultView[0]["so_lien"] = (so_lien_hd == 0 || i % so_lien_hd == 0 ? so_lien_hd : i % so_lien_hd);
                                dsSource.Tables[0].DefaultView[0]["ht_tt"] = txtHt_tt.Text;
                                InsertSubRow();
                                GridSearch.V_In((1), so_lien_xac_minh >= i && string.IsNullOrEmpty(dsSource.Tables[0].DefaultView[0]["ban_sao"].ToString()));
                                // Self-printed invoices, and mau_tu_in 2 layouts of nd51
                                // e-invoice vouchers, record the count once per voucher, after
                                // the first pass.
                                if ((mau_tu_in == "1" || (mau_tu_in == "2" && nd51 == "1" && dsSource.Tables[0].Rows[j]["sd_hddt_yn"].ToString().Trim().Equals("1"))) && i == 1)
                                    if (GridSearch.PrintSuccess)
                                    {
                                        // Stores the count for voucher j and copies the stored
                                        // count back into row j of DsTrans.
                                        StartUpTrans.UpdateSl_in(dsSource.Tables[0].Rows[j]["stt_rec"].ToString(), (((DataRecord)GridSearch.XGReport.ActiveRecord).DataItem as DataRowView)["id"].ToString(), txtlien.Text);
                                        StartUpTrans.DsTrans.Tables[0].Rows[j]["sl_in"] = StartUpTrans.GetSl_in(dsSource.Tables[0].Rows[j]["stt_rec"].ToString()).ToString();
                                    }

                            }
                            i++;
                        }
                    }
                    // The settings are saved once for the whole run.
                    StartUpTrans.SetPhIn(DataContext as DataTable);
                    // Puts the main form's views back on its own voucher. dsSource is put back
                    // the same way.
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[r]["stt_rec"] + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[r]["stt_rec"] + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
                    dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[r]["stt_rec"] + "'";
                    dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[r]["stt_rec"] + "'";
                }

            }
        }

        void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            BtnXem_Click(sender, e);
        }
        /// <summary>
        /// Previews the current voucher. Unlike printing, it does not write so_lien, so the preview
        /// shows whatever copy number the header currently holds.
        /// </summary>
        private void BtnXem_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null) return;
            string Stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            if (GridSearch.IsSelectedInlt)
            {
                if (IsPhieuht())
                    GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, Stt_rec);
                else
                    LoadDsSourceLT(Stt_rec);
                GridSearch.V_Xem();
            }
            else
            {
                hddt();
                // A print count other than "0" puts the copy caption on the preview and refreshes
                // sl_in in DsTrans.
                string sl_in = StartUpTrans.GetSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToString();
                if (!sl_in.Equals("0"))
                {
                    dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"] = sl_in;
                }
                dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                dsSource.Tables[0].DefaultView[0]["ht_tt"] = txtHt_tt.Text;
                InsertSubRow();
                GridSearch.V_Xem();
                StartUpTrans.SetPhIn(DataContext as DataTable);
            }
        }
        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        /// <summary>
        /// A blank value becomes 0 only once focus has left the box and everything inside it.
        /// </summary>
        private void txtctu0_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtctu0.IsFocusWithin)
                if (Convert.ToString(txtctu0.Value) == "") txtctu0.Value = 0;
        }

        /// <summary>
        /// The copy count follows the same rule. A count of 0 gives rp = Ceiling(0) = 0, so the
        /// print loops run no passes.
        /// </summary>
        private void txtlien_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtlien.IsFocusWithin)
                if (Convert.ToString(txtlien.Value) == "") txtlien.Value = 0;
        }

        /// <summary>
        /// Exports the current voucher to PDF only when dsSource's header view shows exactly one
        /// row. The file name comes from that row, and the window handle is passed along. In the
        /// continuous case the grid gets the continuous DataSet, but hddt and InsertSubRow still
        /// run on dsSource, as in the single case.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (dsSource.Tables[0].DefaultView.Count == 1)
            {
                string sFileName = StartUpTrans.GetFileNameExportWithSignature(dsSource.Tables[0].DefaultView[0]);
                var wih = new System.Windows.Interop.WindowInteropHelper(this);
                var formHandle = wih.Handle;

                string Stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                if (GridSearch.IsSelectedInlt)
                {
                    if (IsPhieuht())
                        GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, Stt_rec);
                    else
                        LoadDsSourceLT(Stt_rec);
                }

                hddt();
                InsertSubRow();
                GridSearch.V_XuatPdf(sFileName, formHandle);
            }
        }

        /// <summary>
        /// Moves the caret to the start as the box loses keyboard focus, so a long payment text
        /// shows from its beginning.
        /// </summary>
        private void txtHt_tt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtHt_tt.SelectionStart = 0;
        }

        /// <summary>
        /// Writes the payment text into the current header at once, so the PDF export, which does
        /// not copy it itself, also carries the edit.
        /// </summary>
        private void txtHt_tt_LostFocus(object sender, RoutedEventArgs e)
        {
            dsSource.Tables[0].DefaultView[0]["ht_tt"] = txtHt_tt.Text;
        }

        /// <summary>
        /// For a voucher that uses e-invoices, copies in the e-invoice serial, number and form
        /// wherever those are not blank. On an adjustment invoice with M_TT_AD_HDDT = 2 it also
        /// flips the sign of the totals and line amounts. The flip is made only once for the form,
        /// so later calls leave the signs as they are.
        /// </summary>
        void hddt()
        {
            DataRowView dv = ((DataRecord)GridSearch.XGReport.ActiveRecord).DataItem as DataRowView;
            // All three conditions must hold: the chosen report is not flagged is_hddt "1", option
            // M_SD_HDDT is "1", and the voucher's sd_hddt_yn is not "0". An empty sd_hddt_yn
            // passes.
            if (!dv["is_hddt"].ToString().Equals("1") && StartupBase.SysObj.GetOption("M_SD_HDDT").ToString().Equals("1") &&
                !dsSource.Tables["TablePH"].DefaultView[0]["sd_hddt_yn"].ToString().Trim().Equals("0"))
            {
                if (dsSource.Tables["TablePH"].DefaultView[0]["so_seri_hddt"].ToString().Trim() != String.Empty)
                    dsSource.Tables["TablePH"].DefaultView[0]["so_seri"] =
                        dsSource.Tables["TablePH"].DefaultView[0]["so_seri_hddt"].ToString();
                if (dsSource.Tables["TablePH"].DefaultView[0]["so_ct_hddt"].ToString().Trim() != string.Empty)
                    dsSource.Tables["TablePH"].DefaultView[0]["so_ct"] = dsSource.Tables["TablePH"].DefaultView[0]["so_ct_hddt"].ToString();
                if (dsSource.Tables["TablePH"].DefaultView[0]["mau_hddt"].ToString().Trim() != String.Empty)
                    dsSource.Tables["TablePH"].DefaultView[0]["mau_hd"] =
                        dsSource.Tables["TablePH"].DefaultView[0]["mau_hddt"].ToString();
                // The voucher is treated as an adjustment when any of its lines has a nonblank
                // stt_rec_hdb, and the first such value found is kept.
                string stt_rec_bu = "";
                for (int i = 0; i < dsSource.Tables["TableCT"].DefaultView.Count; i++)
                {
                    if (!string.IsNullOrEmpty(dsSource.Tables["TableCT"].DefaultView[i]["stt_rec_hdb"].ToString().Trim()))
                    {
                        stt_rec_bu = dsSource.Tables["TableCT"].DefaultView[i]["stt_rec_hdb"].ToString().Trim();
                        break;
                    }
                }
                if (stt_rec_bu != String.Empty)
                {
                    {
                        if (StartUp.M_TT_AD_HDDT.Equals(2) && !daDoiDau)
                        {
                            daDoiDau = true;
                            string[] cols = { "t_tien2", "t_tien_nt2", "t_thue", "t_thue_nt", "t_tt", "t_tt_nt", "t_thuefree", "t_thue0", "t_thue5", "t_thue10", "t_tien_sau_ck_nt", "t_tien_sau_ck", "t_tien_hangfree", "t_tien_hang0", "t_tien_hang5", "t_tien_hang10", "t_thanh_toanfree", "t_thanh_toan0", "t_thanh_toan5", "t_thanh_toan10", "t_thuefree_nt", "t_thue0_nt", "t_thue5_nt", "t_thue10_nt", "t_tien_hangfree_nt", "t_tien_hang0_nt", "t_tien_hang5_nt", "t_tien_hang10_nt", "t_thanh_toanfree_nt", "t_thanh_toan0_nt", "t_thanh_toan5_nt", "t_thanh_toan10_nt" };
                            // Header totals go through ParseDecimal, so a blank or non-numeric
                            // total becomes 0 before it is negated. Line amounts use
                            // decimal.TryParse, which also yields 0 when parsing fails. Example: a
                            // t_tien2 of 1500 becomes -1500.
                            foreach (string col in cols)
                                dsSource.Tables[0].DefaultView[0][col] = -ParseDecimal(dsSource.Tables[0].DefaultView[0][col], 0);

                            foreach (DataRowView dvC in dsSource.Tables["TableCT"].DefaultView)
                            {
                                decimal gia2 = 0; decimal.TryParse(dvC["gia2"].ToString().Trim(), out gia2);
                                dvC["gia2"] = -gia2;

                                decimal gia_nt2 = 0; decimal.TryParse(dvC["gia_nt2"].ToString().Trim(), out gia_nt2);
                                dvC["gia_nt2"] = -gia_nt2;
                                decimal tien2 = 0; decimal.TryParse(dvC["tien2"].ToString().Trim(), out tien2);
                                dvC["tien2"] = -tien2;
                                decimal tien_nt2 = 0; decimal.TryParse(dvC["tien_nt2"].ToString().Trim(), out tien_nt2);
                                dvC["tien_nt2"] = -tien_nt2;
                                decimal thue = 0; decimal.TryParse(dvC["thue"].ToString().Trim(), out thue);
                                dvC["thue"] = -thue;
                                decimal thue_nt = 0; decimal.TryParse(dvC["thue_nt"].ToString().Trim(), out thue_nt);
                                dvC["thue_nt"] = -thue_nt;
                            }
                        }
                    }
                }
                // Only TablePH's changes are accepted here, and the TableCT rows keep their
                // modified state.
                dsSource.Tables["TablePH"].AcceptChanges();
            }
        }
        /// <summary>
        /// Same as hddt(), but for a given DataSet and without the daDoiDau guard, so each call
        /// negates again. ExportPDT_LT calls it once for each freshly built ds1.
        /// </summary>
        void hddt(DataSet ds)
        {
            DataRowView dv = ((DataRecord)GridSearch.XGReport.ActiveRecord).DataItem as DataRowView;
            if (!dv["is_hddt"].ToString().Equals("1") && StartupBase.SysObj.GetOption("M_SD_HDDT").ToString().Equals("1") &&
                !ds.Tables["TablePH"].DefaultView[0]["sd_hddt_yn"].ToString().Trim().Equals("0"))
            {
                if (ds.Tables["TablePH"].DefaultView[0]["so_seri_hddt"].ToString().Trim() != String.Empty)
                    ds.Tables["TablePH"].DefaultView[0]["so_seri"] =
                        ds.Tables["TablePH"].DefaultView[0]["so_seri_hddt"].ToString();
                if (ds.Tables["TablePH"].DefaultView[0]["so_ct_hddt"].ToString().Trim() != string.Empty)
                    ds.Tables["TablePH"].DefaultView[0]["so_ct"] = ds.Tables["TablePH"].DefaultView[0]["so_ct_hddt"].ToString();
                if (ds.Tables["TablePH"].DefaultView[0]["mau_hddt"].ToString().Trim() != String.Empty)
                    ds.Tables["TablePH"].DefaultView[0]["mau_hd"] =
                        ds.Tables["TablePH"].DefaultView[0]["mau_hddt"].ToString();
                string stt_rec_bu = "";
                for (int i = 0; i < ds.Tables["TableCT"].DefaultView.Count; i++)
                {
                    if (!string.IsNullOrEmpty(ds.Tables["TableCT"].DefaultView[i]["stt_rec_hdb"].ToString().Trim()))
                    {
                        stt_rec_bu = ds.Tables["TableCT"].DefaultView[i]["stt_rec_hdb"].ToString().Trim();
                        break;
                    }
                }
                if (stt_rec_bu != String.Empty)
                {
                    {
                        if (StartUp.M_TT_AD_HDDT.Equals(2))
                        {
                            string[] cols = { "t_tien2", "t_tien_nt2", "t_thue", "t_thue_nt", "t_tt", "t_tt_nt", "t_thuefree", "t_thue0", "t_thue5", "t_thue10", "t_tien_sau_ck_nt", "t_tien_sau_ck", "t_tien_hangfree", "t_tien_hang0", "t_tien_hang5", "t_tien_hang10", "t_thanh_toanfree", "t_thanh_toan0", "t_thanh_toan5", "t_thanh_toan10", "t_thuefree_nt", "t_thue0_nt", "t_thue5_nt", "t_thue10_nt", "t_tien_hangfree_nt", "t_tien_hang0_nt", "t_tien_hang5_nt", "t_tien_hang10_nt", "t_thanh_toanfree_nt", "t_thanh_toan0_nt", "t_thanh_toan5_nt", "t_thanh_toan10_nt" };
                            foreach (string col in cols)
                                ds.Tables[0].DefaultView[0][col] = -ParseDecimal(ds.Tables[0].DefaultView[0][col], 0);

                            foreach (DataRowView dvC in ds.Tables["TableCT"].DefaultView)
                            {
                                decimal gia2 = 0; decimal.TryParse(dvC["gia2"].ToString().Trim(), out gia2);
                                dvC["gia2"] = -gia2;

                                decimal gia_nt2 = 0; decimal.TryParse(dvC["gia_nt2"].ToString().Trim(), out gia_nt2);
                                dvC["gia_nt2"] = -gia_nt2;
                                decimal tien2 = 0; decimal.TryParse(dvC["tien2"].ToString().Trim(), out tien2);
                                dvC["tien2"] = -tien2;
                                decimal tien_nt2 = 0; decimal.TryParse(dvC["tien_nt2"].ToString().Trim(), out tien_nt2);
                                dvC["tien_nt2"] = -tien_nt2;
                                decimal thue = 0; decimal.TryParse(dvC["thue"].ToString().Trim(), out thue);
                                dvC["thue"] = -thue;
                                decimal thue_nt = 0; decimal.TryParse(dvC["thue_nt"].ToString().Trim(), out thue_nt);
                                dvC["thue_nt"] = -thue_nt;
                            }
                        }
                    }
                }
                ds.Tables["TablePH"].AcceptChanges();
            }
        }

        /// <summary>
        /// Row-by-row e-invoice substitution for a continuous DataSet, where each row of table_name
        /// carries both the header totals and the line amounts. The gate differs from hddt(): it
        /// requires StartUp.M_SD_HDDT not to be "0" instead of the M_SD_HDDT option being "1", and
        /// sd_hddt_yn is checked for each row.
        /// </summary>
        private void hddtLT(DataSet ds, string table_name)
        {
            //neu in hoa don dien tu thi lay du lieu hoa don dien tu
            DataRowView dv = ((DataRecord)GridSearch.XGReport.ActiveRecord).DataItem as DataRowView;
            if (!dv["is_hddt"].ToString().Equals("1") && !StartUp.M_SD_HDDT.Equals("0")) // hddt: OR
            {
                DataRow dr;
                for (int i = 0; i < ds.Tables[table_name].Rows.Count; i++)
                {
                    dr = ds.Tables[table_name].Rows[i];
                    var stt_rec = dr["stt_rec"].ToString().Trim();
                    if (!dr["sd_hddt_yn"].ToString().Trim().Equals("0")) // hddt: not de trong && 0
                    {
                        if (dr["so_seri_hddt"].ToString().Trim() != String.Empty)
                            dr["so_seri"] =
                                dr["so_seri_hddt"].ToString();
                        if (dr["so_ct_hddt"].ToString().Trim() != string.Empty)
                            dr["so_ct"] = dr["so_ct_hddt"].ToString();
                        if (dr["mau_hddt"].ToString().Trim() != String.Empty)
                            dr["mau_hd"] =
                                dr["mau_hddt"].ToString();
                        string stt_rec_bu = "";
                        // A row belongs to an adjustment when any row with the same stt_rec has a
                        // nonblank stt_rec_hdb. In that case every row of the voucher is negated,
                        // each one once.
                        var rs = ds.Tables[table_name].AsEnumerable().Where(x => x["stt_rec"].ToString().Trim() == stt_rec &&
                            !string.IsNullOrEmpty(x["stt_rec_hdb"].ToString().Trim()));

                        if (rs.Count() != 0)
                            stt_rec_bu = rs.ToList()[0]["stt_rec_hdb"].ToString().Trim();

                        // == Open1(phieubu)
                        if (stt_rec_bu != String.Empty)
                        {
                            if (StartUp.M_TT_AD_HDDT.Equals(2))
                            {
                                string[] cols = {
                                    "t_tien2", "t_tien_nt2", "t_thue", "t_thue_nt", "t_tt", "t_tt_nt", "t_thuefree", "t_thue0", "t_thue5", "t_thue10",
                                    "t_tien_sau_ck_nt", "t_tien_sau_ck", "t_tien_hangfree", "t_tien_hang0", "t_tien_hang5", "t_tien_hang10", "t_thanh_toanfree",
                                    "t_thanh_toan0", "t_thanh_toan5", "t_thanh_toan10", "t_thuefree_nt", "t_thue0_nt", "t_thue5_nt", "t_thue10_nt",
                                    "t_tien_hangfree_nt", "t_tien_hang0_nt", "t_tien_hang5_nt", "t_tien_hang10_nt", "t_thanh_toanfree_nt",
                                    "t_thanh_toan0_nt", "t_thanh_toan5_nt", "t_thanh_toan10_nt",
                                    "gia2", "gia_nt2", "tien2", "tien_nt2", "thue", "thue_nt"
                                };
                                string[] cols_ct = {
                                    "gia2", "gia_nt2", "tien2", "tien_nt2", "thue", "thue_nt"
                                };
                                // Line amount columns that are DBNull stay DBNull. Every other
                                // value, totals included, is parsed (0 when unparsable) and
                                // negated. Example: a tien2 of 200 becomes -200.
                                foreach (string col in cols)
                                    if (Array.Exists(cols_ct, x => x == col) &&
                                         dr[col] == DBNull.Value)
                                        continue;
                                    else
                                        dr[col] = -ParseDecimal(dr[col], 0);

                            }
                        }
                        // == Close1(phieubu)
                    }
                }
                ds.Tables[table_name].AcceptChanges();
            }
        }
        /// <summary>
        /// Every call here passes 0 as the default, and decimal.TryParse leaves 0 when parsing
        /// fails, so blank or DBNull text yields 0.
        /// </summary>
        private static decimal ParseDecimal(object value, decimal defaultvalue)
        {
            decimal d = defaultvalue;
            decimal.TryParse(value.ToString().Trim(), out d);
            return d;
        }
        /// <summary>
        /// Joins ngay_ct formatted as yyyyMMdd, the trimmed ma_qs and the trimmed so_ct with
        /// underscores, then passes the result through SysFunc.DeleteSpecialCharacter. Example:
        /// ma_qs "AA" and so_ct "0001" give the date's eight digits followed by _AA_0001.
        /// </summary>
        public string GetFilePDFName(DataRow dr)
        {
            string fileName = "";
            fileName = string.Format("{0}_{1}_{2}", Convert.ToDateTime(dr["ngay_ct"]).ToString("yyyyMMdd"), dr["ma_qs"].ToString().Trim(), dr["so_ct"].ToString().Trim());
            return LorlaNor.SysFunc.DeleteSpecialCharacter(StartupBase.SysObj, fileName);
        }
        private void btnPDF_lt_Click(object sender, RoutedEventArgs e)
        {
            ExportPDT_LT();
        }
        /// <summary>
        /// Exports every filtered voucher to its own PDF in a folder the user picks. With option
        /// M_IN_HOI_CK "1" nothing is exported unless the user answers Yes. In every case the
        /// form closes at the end.
        /// </summary>
        public void ExportPDT_LT()
        {
            bool blnOk = false;
            string sFolder = "";
            if (GridSearch.XGReport.ActiveRecord == null) return;
            DataRowView dv = ((DataRecord)GridSearch.XGReport.ActiveRecord).DataItem as DataRowView;
            string mau_tu_in = dv["mau_tu_in"].ToString();
            string nd51 = dv["nd51"].ToString();
            // A self-printed nd51 layout needs a login before anything else, even before the
            // IsQLHD check can refuse it.
            if (mau_tu_in == "1" && nd51 == "1")
            {
                FrmLogin login = new FrmLogin();
                login.ShowDialog();
                if (!login.IsLogined) return;
            }
            if (StartUp.IsQLHD && mau_tu_in == "1")
            {
                ExMessageBox.Show(3952, "Có chứng từ thuộc mẫu hóa đơn tự in, không xuất PDF liên tục được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // Any M_IN_HOI_CK value other than "1" skips the question. When the question is asked,
            // only Yes continues, and No falls through to closing the form.
            if (StartupBase.SysObj.GetOption("M_IN_HOI_CK").ToString() != "1" ||
                ExMessageBox.Show(4002, "Có chắc chắn xuất PDF tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo,
                    MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    using (var fbdProject = new System.Windows.Forms.FolderBrowserDialog())
                    {
                        System.Windows.Forms.DialogResult dlgResult = fbdProject.ShowDialog();
                        if (dlgResult == System.Windows.Forms.DialogResult.OK)
                        {
                            sFolder = fbdProject.SelectedPath;
                            // Row 0 is skipped, as in BtnInLT_Click. Vouchers with status "3" are
                            // left out, and so are e-invoice vouchers (sd_hddt_yn not "0") whose
                            // ma_dvcs differs from row 0 of DmdvcsInfo.
                            for (int i = 1; i < StartUpTrans.DsTrans.Tables[0].Rows.Count; i++)
                            {
                                if (dsSource.Tables[0].Rows[i]["status"].ToString() == "3" || (!dsSource.Tables[0].Rows[i]["sd_hddt_yn"].ToString().Equals("0")
                                    && !StartupBase.SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString().Trim().Equals(dsSource.Tables[0].Rows[i]["ma_dvcs"].ToString().Trim())))
                                    continue;
                                var Stt_rec = dsSource.Tables[0].Rows[i]["stt_rec"].ToString();
                                string fileName = GetFilePDFName(dsSource.Tables[0].Rows[i]);
                                // In the continuous case, the grid gets the continuous DataSet for
                                // this one voucher and exports it under the voucher's own file
                                // name.
                                if (GridSearch.IsSelectedInlt)
                                {
                                    if (IsPhieuht())
                                        GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, Stt_rec);
                                    else
                                        LoadDsSourceLT(Stt_rec);

                                    GridSearch.V_XuatPdf_LT(sFolder, fileName, new System.Windows.Interop.WindowInteropHelper(this).Handle);
                                }
                                else
                                {
                                    // Otherwise a standalone DataSet is rebuilt for voucher i. It
                                    // goes through the same steps as the constructor, then
                                    // e-invoice substitution and line preparation, so one
                                    // voucher's sign changes and numbering stay out of the next
                                    // voucher's data.
                                    DataSet ds1 = new DataSet();
                                    // Clone copies only the schema. The row is added through
                                    // ItemArray because a DataRow that already belongs to
                                    // dsSource's table cannot be added to another table.
                                    DataTable dt1 = dsSource.Tables[0].Clone();
                                    DataRow r = dsSource.Tables[0].Rows[i];
                                    dt1.Rows.Add(r.ItemArray);
                                    dt1.TableName = "TablePH";
                                    // dv1 is dsSource's own detail view, not a copy, so this
                                    // filter stays on it after the export. ToTable then copies
                                    // just this voucher's lines.
                                    DataView dv1 = dsSource.Tables[1].DefaultView; dv1.RowFilter = "stt_rec= '" + Stt_rec + "'";
                                    DataTable dt2 = dv1.ToTable();
                                    dt2.TableName = "TableCT";
                                    dt1.DefaultView.RowFilter = "stt_rec= '" + Stt_rec + "'";
                                    dt2.DefaultView.RowFilter = "stt_rec= '" + Stt_rec + "'";
                                    dt2.DefaultView.Sort = "stt_rec0";
                                    ds1.Tables.Add(dt1);
                                    // Lines are numbered 1, 2 and so on in the row order ToTable
                                    // produced from the view.
                                    for (int k = 0; k < dt2.Rows.Count; k++)
                                        if (dt2.Columns.Contains("stt"))
                                        {
                                            dt2.Rows[k]["stt"] = k + 1;
                                        }
                                    dt2.AcceptChanges();
                                    ds1.Tables.Add(dt2);
                                    StartUp.GetDmnt(ds1);
                                    ds1.Tables.Add(CreateTableInfo().Copy());
                                    ds1.Tables.Add(CreateTableMST(StartUp.M_MA_THUE, "TableMST_NB").Copy());
                                    // The buyer's tax code comes from the copied header row.
                                    // Rows[0] is used here because dt1 holds just one row.
                                    ds1.Tables.Add(CreateTableMST(ds1.Tables["TablePH"].Rows[0]["ma_so_thue"].ToString().TrimEnd(), "TableMST_NM").Copy());
                                    CreateFormatMoney(ds1);
                                    UpdateEmptyTaxCode(ds1);
                                    GopDong90(ds1);
                                    FrmArcthd1.CalTax(ds1.Tables[0], ds1.Tables[1]);
                                    hddt(ds1);
                                    ds1 = InsertSubRow2(ds1);
                                    GridSearch.DSource = ds1;
                                    var wih = new System.Windows.Interop.WindowInteropHelper(this);
                                    var formHandle = wih.Handle;

                                    GridSearch.V_XuatPdf_LT(sFolder, fileName, formHandle);
                                }
                            }
                            // Set only after a folder was picked and every row was visited.
                            blnOk = true;
                        }
                    }
                }
            if (blnOk)
            {
                // On Yes, the folder is opened through Process.Start.
                if (ExMessageBox.Show(3901, "Chương trình đã thực hiện xong, có muốn mở thư mục chứa tệp PDF?",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
                    == MessageBoxResult.Yes)
                    System.Diagnostics.Process.Start(sFolder);
            }
            base.Close();
        }

        /// <summary>
        /// Continuous preview of every voucher in the list. VcIn reports take the list from
        /// DsTrans, and the others take it from dsSource.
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
        /// Builds the continuous DataSet for the given stt_rec list, binds it to the grid and then
        /// adjusts it in order: after-discount totals and CalTax2 on table1, the header filter
        /// copied from dsSource, so_ct_goc from txtctu0, GridSearch.InsertSubRowLT with the index
        /// of the last table, and e-invoice substitution on table1. The print settings are saved at
        /// the end.
        /// </summary>
        private void LoadDsSourceLT(string strlist)
        {
            GridSearch.DSource = StartUp.GetDsSourceLT(dsSource, strlist);
            UpdateDataXemLT(GridSearch.DSource);
            string table_name = "";
            // The header table is named Table when the returned DataSet has one, and TablePH
            // otherwise. The filter is copied from dsSource's table of that name, and so_ct_goc
            // goes into that table's first visible row.
            if (!GridSearch.DSource.Tables.Contains("Table"))
                table_name = "TablePH";
            else
                table_name = "Table";
            GridSearch.DSource.Tables[table_name].DefaultView.RowFilter = dsSource.Tables[table_name].DefaultView.RowFilter;
            GridSearch.DSource.Tables[table_name].DefaultView[0]["so_ct_goc"] = txtctu0.Value;
            GridSearch.InsertSubRowLT(StartUpTrans.Ma_ct, GridSearch.DSource.Tables.Count - 1);
            hddtLT(GridSearch.DSource, "table1");
            StartUpTrans.SetPhIn(DataContext as DataTable);
        }
        /// <summary>
        /// True when the active report's trimmed nhom_bc is exactly "VcIn". Callers use it to
        /// choose GetDsSourceHTLT over the dsSource-based data. The cast assumes a data record is
        /// active.
        /// </summary>
        private bool IsPhieuht()
        {
            DataRecord dr = (DataRecord)GridSearch.XGReport.ActiveRecord;
            DataRowView dv = dr.DataItem as DataRowView;
            string nhom_bc = dv["nhom_bc"].ToString().Trim();
            return nhom_bc == "VcIn";
        }

        /// <summary>
        /// Adds a one-row FormatsTable holding the two money formats from StartUp. A DataSet that
        /// already has the table is left as it is, so repeated calls add nothing.
        /// </summary>
        public void CreateFormatMoney(DataSet ds)
        {
            if (ds.Tables.Contains("FormatsTable")) return;

            ds.Tables.Add(new DataTable("FormatsTable"));

            ds.Tables["FormatsTable"].Columns.Add(new DataColumn("M_IP_TIEN"));
            ds.Tables["FormatsTable"].Columns.Add(new DataColumn("M_IP_TIEN_NT"));
            DataRow row = ds.Tables["FormatsTable"].NewRow();
            row["M_IP_TIEN"] = StartUp.M_IP_TIEN;
            row["M_IP_TIEN_NT"] = StartUp.M_IP_TIEN_NT;
            ds.Tables["FormatsTable"].Rows.Add(row);
        }

        /// <summary>
        /// Collapses all detail lines with ma_loai "90" of each voucher into one line that holds
        /// their summed tien2 and tien_nt2. A voucher with a blank stt_rec or no such lines is
        /// skipped. The new line's other columns keep their defaults.
        /// </summary>
        public static void GopDong90(DataSet ds)
        {
            foreach (DataRow dr in ds.Tables["TablePH"].Rows)
            {
                string stt_rec = dr["stt_rec"].ToString().Trim();
                if (string.IsNullOrEmpty(stt_rec)) continue;
                // submaster is a lazy query that runs again on every use, and the removal loop
                // below depends on this.
                var submaster =
                    ds.Tables["TableCT"].AsEnumerable()
                        .Where(x => x["ma_loai"].ToString().Trim() == "90" && x["stt_rec"].ToString().Trim() == stt_rec);
                if (submaster.Count() == 0) continue;
                DataRow ord = ds.Tables["TableCT"].NewRow();
                ord["stt_rec"] = stt_rec;
                ord["stt_rec0"] = ds.Tables["TableCT"].AsEnumerable().Where(x => x["stt_rec"].ToString().Trim() == stt_rec)
                    .Max(x => x["stt_rec0"].ToString()) + "1";
                ord["ma_loai"] = "90";
                ord["tien2"] = submaster.Sum(x => ParseDecimal(x["tien2"], 0));
                ord["tien_nt2"] = submaster.Sum(x => ParseDecimal(x["tien_nt2"], 0));
                // The count is taken first. Each Remove drops a row from the table, so running
                // submaster again brings the next matching row to position 0. Example: three type
                // 90 lines take three passes, and each pass removes the line that is then first.
                int t_row = submaster.Count();
                for (int j = 0; j < t_row; j++)
                    ds.Tables["TableCT"].Rows.Remove(submaster.ElementAt(0));
                ds.Tables["TableCT"].Rows.Add(ord);
            }
            // Accepting changes marks the added lines Unchanged, and the removed lines are already
            // out of the table.
            ds.Tables["TableCT"].AcceptChanges();
        }
        /// <summary>
        /// Fills an empty line tax code with "KT". Type 90 lines are left as they are, and the
        /// constructor runs this before GopDong90, so the merged line added there is not filled
        /// either.
        /// </summary>
        public static void UpdateEmptyTaxCode(DataSet ds)
        {
            DataRowCollection drc = ds.Tables["TableCT"].Rows;
            for (int i = 0; i < drc.Count; i++)
            {
                if (drc[i]["ma_loai"].ToString().Trim() == "90")
                    continue;
                if (string.IsNullOrEmpty(drc[i]["ma_thue_i"].ToString().Trim()))
                {
                    drc[i]["ma_thue_i"] = "KT";
                }
            }
        }
    }
}

/*
 * Runs the print dialog for accounts-payable vouchers: it prints, previews and exports to PDF
 * either the current voucher or every voucher in the filtered list, using a report chosen in
 * GridSearch. The constructor gives GridSearch a copy of the transaction DataSet with an extra
 * table, and Form_Loaded binds the print-settings table (PhIn) as DataContext. Most actions share
 * one sequence: ShowOrder lets the user see the voucher order and writes its stt_rec list into
 * PhIn, StartUp.ShowData prepares GridSearch.DSource, then GridSearch prints, previews or exports
 * it. When the grid's selected report is a list-style one (IsSelectedInlt), LoadDsSourceLT
 * replaces DSource first and the copy count and order steps are skipped.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Controls.Editors;

using DalnoLio;
using SmDefine;
using SmReport4;
using System.Data;
using SmVcLib4;

using static SmReport4.Report;
using Infragistics.Windows.DataPresenter.Events;
using System.Linq.Expressions;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;

namespace AccountsPayableVoucher
{
    /// <summary>
    /// Interaction logic for FrmIn.xaml
    /// </summary>
    public partial class FrmIn : Form
    {

        /// <summary>
        /// Working copy of StartUpTrans.DsTrans plus an empty "tbDetail" table, built in the
        /// constructor and handed to GridSearch as its data source. Handlers later read
        /// GridSearch.DSource rather than this field, because LoadDsSourceLT can swap that source
        /// for a new set.
        /// </summary>
        private DataSet dsSource = new DataSet();

        public FrmIn()
        {
            InitializeComponent();

            // The report group comes from the "rep_file" command entry. The handler below keeps
            // BtnXemLT enabled only while the active report row allows it.
            GridSearch.ReportGroupName = StartUpTrans.CommandInfo["rep_file"].ToString();
            GridSearch.XGReport.RecordActivated += new EventHandler<RecordActivatedEventArgs>(XGReport_RecordActivated);

            // A copy is used so that the filters and sorts applied for printing do not touch the
            // transaction data shown by the caller.
            dsSource = StartUpTrans.DsTrans.Copy();
            DataTable tbdetail = new DataTable();
            tbdetail.TableName = "tbDetail";
            dsSource.Tables.Add(tbdetail);
            GridSearch.DSource = dsSource;
            string m_view_lt = Sys.Option["M_VIEW_LT"].ToString().Trim();
            // When option M_VIEW_LT is "0", the BtnXemLT column is collapsed to zero width and the
            // window shrinks by the button width plus 12. The button also leaves the tab order, so
            // it can neither be seen nor reached.
            if (m_view_lt.Equals("0"))
            {
                Width = Width - BtnXemLT.Width - 12;
                Grid grid = BtnXemLT.Parent as Grid;
                int index = Grid.GetColumn(BtnXemLT);
                grid.ColumnDefinitions[index].Width = new GridLength(0);
                BtnXemLT.IsTabStop = false;
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            Title = SmLib4.SysFunc.Cat_Dau(Title);
            // If PhIn has no saved settings, one row is seeded. Its stt_rec comes from the first
            // visible transaction row, so01 starts at 0, and so02 takes the document's so_lien
            // value, or 1 when that value is DBNull.
            DataTable tbPhIn = StartUpTrans.GetPhIn();
            if (tbPhIn.Rows.Count == 0)
            {
                DataRow dr = tbPhIn.NewRow();
                dr["ma_ct"] = StartupBase.Ma_ct;
                dr["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                dr["so01"] = 0;
                dr["so02"] = StartUpTrans.DmctInfo["so_lien"] == DBNull.Value ? 1 : StartUpTrans.DmctInfo["so_lien"];
                tbPhIn.Rows.Add(dr);
            }
            // The text boxes bind to this table, and later SetPhIn calls save it back from
            // DataContext.
            DataContext = tbPhIn;
            txtctu0.Focus();
        }

        /// <summary>
        /// Adds a PhinInfo row for every transaction row whose stt_rec is not blank and not already
        /// in PhinInfo (compared after Trim). so02 is named in the list, but no case sets it, so it
        /// keeps the new row's default.
        /// </summary>
        private void UpdateToPhin_Inlt()
        {
            string[] columns = new string[] { "stt_rec", "ma_ct", "so01", "so02", "ngay_ky_phieu", "nguoi_lap_phieu" };
            var rows = StartUpTrans.DsTrans.Tables[0].AsEnumerable().Where(x => x["stt_rec"].ToString().Trim() != "" && !StartUpTrans.PhinInfo.Rows.Cast<DataRow>().Any(y => x["stt_rec"].ToString().Trim() == y["stt_rec"].ToString().Trim()))
                .Select(x =>
                {
                    var myrow = StartUpTrans.PhinInfo.NewRow();
                    foreach (string colname in columns)
                    {
                        switch (colname)
                        {
                            case "stt_rec":
                                myrow[colname] = x[colname];
                                break;
                            case "ma_ct":
                                myrow[colname] = StartupBase.Ma_ct;
                                break;
                            case "so01":
                                myrow[colname] = 0;
                                break;
                            case "ngay_ky_phieu":
                                // Loai_ngay_ky decides the signing date: "1" takes ngay_lct, "2"
                                // takes ngay_ct, and "3" takes today's date with no time. Any
                                // other value leaves the column unset.
                                switch (StartUpTrans.Loai_ngay_ky)
                                {
                                    case "1":
                                        myrow[colname] = x["ngay_lct"];
                                        break;
                                    case "2":
                                        myrow[colname] = x["ngay_ct"];
                                        break;
                                    case "3":
                                        myrow[colname] = DateTime.Now.Date;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            case "nguoi_lap_phieu":
                                // The user's Comment is filled in as nguoi_lap_phieu only when the
                                // user is flagged La_nguoi_lap_phieu.
                                if (Sys.User.La_nguoi_lap_phieu) myrow[colname] = Sys.User.Comment;
                                break;
                            default:
                                break;
                        }

                    }
                    return myrow;
                }).ToArray();
            // The guard matters because CopyToDataTable throws on an empty sequence. The merge
            // overwrites matching rows without preserving changes, and it ignores columns that
            // PhinInfo lacks.
            if (rows.Count() > 0)
                StartUpTrans.PhinInfo.Merge(rows.CopyToDataTable(), false, MissingSchemaAction.Ignore);
        }

        /// <summary>
        /// Prints the current voucher. With unit licensing on, it stops when the first visible
        /// voucher's ma_dvcs differs from the current unit's, compared after Trim.
        /// </summary>
        private void BtnIn_Click(object sender, RoutedEventArgs e)
        {
            if (Report.Checker.IsLicByUnit() && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != StartupBase.SysObj.M_ma_dvcs.Trim())
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // For a list-style report, the data for the current stt_rec is loaded and printed
            // once, then the form closes without asking for order or copies.
            if (GridSearch.IsSelectedInlt)
            {
                LoadDsSourceLT(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
                GridSearch.V_In(1);
                Close();
                return;
            }
            // ShowOrder runs before printing so that gc16 in PhIn holds the stt_rec order when the
            // report reads it.
            ShowOrder();
            if (txtlien.Value != null)
            {

                int iso02 = 1;
                // Prints are sent as batches: requested copies divided by the report's so_lien,
                // rounded up. For example, txtlien 5 with so_lien 2 gives ceil(2.5) = 3 runs of
                // the loop.
                int soLien = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));

                // The form hides for the whole print loop and is closed afterwards rather than
                // shown again.
                Hide();
                while (iso02 <= soLien)
                {
                    // The first argument is true when the active report row's mau matches
                    // M_MA_NT0, compared in upper case. The second argument passes the row's lan.
                    StartUp.ShowData((((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView))["mau"].ToString().ToUpper() == StartupBase.M_MA_NT0
                    , ((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["lan"].ToString().ToUpper(), GridSearch.DSource);
                    // Before each print, table 0 gets the row filter from the caller's transaction
                    // view again, so every batch prints the same vouchers.
                    GridSearch.DSource.Tables[0].DefaultView.RowFilter = StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter;
                    GridSearch.V_In(1);
                    iso02++;
                }
                StartUpTrans.SetPhIn(DataContext as DataTable);
            }
            Close();

        }

        /// <summary>
        /// Prints every voucher in the filtered list. The unit check runs over the whole data
        /// source, and when M_IN_HOI_CK is 1 the user must confirm first, with No as the default
        /// answer.
        /// </summary>
        private void BtnInLT_Click(object sender, RoutedEventArgs e)
        {
            if (!Report.Checker.IsValidUnit2Print(GridSearch.DSource))
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (StartUpTrans.M_IN_HOI_CK == 1 && ExMessageBox.Show(475, "Có chắc chắn in tất cả các chứng từ đã được lọc ?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
            if (GridSearch.IsSelectedInlt)
            {
                LoadDsSourceLT(StartUp.GetSttList(GridSearch.DSource));
                GridSearch.V_In(1);
                Close();
                return;
            }
            // Without a copy count, nothing prints and the form only closes.
            if (txtlien.Value != null)
            {
                int irec = 1;
                int soLien = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));

                Hide();
                // The mau and lan of the active report row decide the layout for every voucher in
                // the loop.
                DataRowView dr = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                // The loop walks the transaction rows from index 1 up to Count - 1.
                for (int index = 1; index < StartUpTrans.DsTrans.Tables[0].Rows.Count; index++)
                {
                    irec = 1;
                    while (irec <= soLien)
                    {
                        // Tables 0, 1 and 2 are narrowed to this voucher's stt_rec, and table 1 is
                        // ordered by stt_rec0. This makes each V_In call print one voucher's
                        // header and lines.
                        GridSearch.DSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[index]["stt_rec"].ToString() + "'";
                        GridSearch.DSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[index]["stt_rec"].ToString() + "'";
                        GridSearch.DSource.Tables[1].DefaultView.Sort = "stt_rec0";
                        GridSearch.DSource.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[index]["stt_rec"].ToString() + "'";
                        StartUp.ShowData((dr["mau"].ToString().ToUpper() == (string)StartupBase.SysObj.GetOption("M_MA_NT0"))
                                                  , dr["lan"].ToString().ToUpper()
                                                  , false
                                                  , GridSearch.DSource
                                                  , StartUpTrans.DsTrans.Tables[0].Rows[index]["stt_rec"].ToString());
                        GridSearch.V_In(1);
                        irec++;
                    }
                }
                // The print settings are saved once, after all vouchers have printed.
                StartUpTrans.SetPhIn(DataContext as DataTable);
            }
            Close();

        }


        /// <summary>
        /// Preview follows the same unit check and list-style branch as BtnIn_Click. The form hides
        /// only while the data is prepared and is made visible again before the preview opens, so
        /// it stays open afterwards.
        /// </summary>
        private void BtnXem_Click(object sender, RoutedEventArgs e)
        {
            if (Report.Checker.IsLicByUnit() && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != StartupBase.SysObj.M_ma_dvcs.Trim())
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (GridSearch.IsSelectedInlt)
            {
                LoadDsSourceLT(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
                GridSearch.V_Xem();
                Close();
                return;
            }
            ShowOrder();
            Hide();

            StartUp.ShowData((((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView))["mau"].ToString().ToUpper() == (string)StartupBase.SysObj.GetOption("M_MA_NT0")
                , ((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["lan"].ToString().ToUpper()
                , GridSearch.DSource);
            // AcceptChanges commits the edits ShowData made to the source, so they show as
            // unchanged rows in the preview.
            GridSearch.DSource.AcceptChanges();
            Visibility = Visibility.Visible;
            GridSearch.DSource.Tables[0].DefaultView.RowFilter = StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter;
            GridSearch.V_Xem();
            StartUpTrans.SetPhIn(DataContext as DataTable);
        }

        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// A double-click on the report grid acts like the preview button.
        /// </summary>
        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            BtnXem_Click(sender, e);
        }

        /// <summary>
        /// Asks the database for the order of the current voucher's related documents and shows
        /// that list to the user. It then stores the list's stt_rec values in PhIn.
        /// </summary>
        private void ShowOrder()
        {
            string m_store_name = "{0}";
            // The procedure name is Process_Store[16] when the array has more than 16 entries, and
            // "[APCTPN2-Get]" otherwise.
            if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 16)
                m_store_name = string.Format(m_store_name, StartUpTrans.Process_Store[16]);
            else
                m_store_name = string.Format(m_store_name, "[APCTPN2-Get]");


            SqlCommand sql = new SqlCommand(m_store_name);
            sql.CommandType = CommandType.StoredProcedure;
            // Every parameter comes from the first visible transaction row, so the result relates
            // to a single voucher.
            sql.Parameters.Add("@Ngay_ct", System.Data.SqlDbType.SmallDateTime).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
            sql.Parameters.Add("@Stt_rec", System.Data.SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            sql.Parameters.Add("@Ma_nx", System.Data.SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"];
            sql.Parameters.Add("@Ma_kh", System.Data.SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"];
            sql.Parameters.Add("@Ma_dvcs", System.Data.SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"];

            DataSet ds = Sql.ExcuteReader(sql);
            // The browse shows rows sorted by stt, and that same sorted view is later used to
            // build gc16.
            ds.Tables[0].DefaultView.Sort = "stt";
            string sbrowse;
            // M_LAN "V" selects the Vbrowse1 column layout and the matching title. Any other
            // language selects Ebrowse1.
            if (StartupBase.M_LAN.Equals("V"))
                sbrowse = StartUpTrans.CommandInfo["Vbrowse1"].ToString();
            else
                sbrowse = StartUpTrans.CommandInfo["Ebrowse1"].ToString();
            SmLib4.SM.FormBrowse.FormBrowse frmOrder = new SmLib4.SM.FormBrowse.FormBrowse(ds.Tables[0].DefaultView, sbrowse);
            frmOrder.frmBrw.Title = SmLib4.SysFunc.Cat_Dau(StartupBase.M_LAN == "V" ? "Thứ tự phát sinh các chứng từ" : "Order of voucher");
            frmOrder.frmBrw.LanguageID = "APCTPN2_7";
            frmOrder.ShowDialog();

            DataTable PhIn = DataContext as DataTable;
            // An empty PhIn gets a blank row so that gc16 can be written.
            if (PhIn.Rows.Count == 0) PhIn.Rows.Add(PhIn.NewRow());
            string sttRecs = "";
            // The stt_rec values are joined with ";" in sorted order. Rows A, B and C give
            // "A;B;C", and an empty result leaves gc16 as "".
            foreach (DataRowView dr in ds.Tables[0].DefaultView) sttRecs += (sttRecs.Length == 0 ? "" : ";") + dr["stt_rec"].ToString();
            PhIn.Rows[0]["gc16"] = sttRecs;
            StartUpTrans.SetPhIn(DataContext as DataTable);

        }

        /// <summary>
        /// Exports a PDF only when exactly one transaction row is visible; in any other case
        /// nothing happens. The unit check and ShowOrder run first, just as they do for printing.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count == 1)
            {
                if (Report.Checker.IsLicByUnit() && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != StartupBase.SysObj.M_ma_dvcs.Trim())
                {
                    ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                ShowOrder();
                StartUp.ShowData((((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView))["mau"].ToString().ToUpper() == (string)StartupBase.SysObj.GetOption("M_MA_NT0")
                 , ((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["lan"].ToString().ToUpper()
                , GridSearch.DSource);
                // The file name comes from the first visible voucher, and the window handle lets
                // the export run with this form as its owner.
                string strFileName = StartUpTrans.GetFileNameExportWithSignature(StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
                IntPtr intPrtHwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                // For a list-style report, DSource is replaced after ShowData has prepared it, and
                // the export uses the new set.
                if (GridSearch.IsSelectedInlt)
                    LoadDsSourceLT(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
                GridSearch.V_XuatPdf(strFileName, intPrtHwnd);
            }


        }

        /// <summary>
        /// Builds a PDF name from the ngay_ct date as yyyyMMdd, the trimmed ma_qs and the trimmed
        /// so_ct, joined by underscores. For example, ma_qs "PN" and so_ct "12" give an eight-digit
        /// date followed by "_PN_12". DeleteSpecialCharacter then removes characters that are not
        /// allowed.
        /// </summary>
        public string GetFilePDFName(DataRow dr)
        {
            String strName = "";
            strName = string.Format("{0}_{1}_{2}", Convert.ToDateTime(dr["ngay_ct"]).ToString("yyyyMMdd")
                                                   , dr["ma_qs"].ToString().Trim()
                                                   , dr["so_ct"].ToString().Trim());
            return SmLib4.SysFunc.DeleteSpecialCharacter(strName);
        }

        private void btnPDF_lt_Click(object sender, RoutedEventArgs e)
        {
            ExportPDT_LT();
        }


        /// <summary>
        /// Exports one PDF per voucher in the filtered list into a folder the user chooses. If the
        /// dialog is cancelled or declined, nothing is exported and no prompt to open the folder
        /// appears, but the form still closes.
        /// </summary>
        public void ExportPDT_LT()
        {
            bool m_check_exit = false;
            string lc_save_path_lt = "";
            if (!Report.Checker.IsValidUnit2Print(GridSearch.DSource))
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            DataRowView dr = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            IntPtr mHwnd;
            mHwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // With the confirm option "1" bulk export happens only when the user answers Yes.
            // Otherwise it runs without asking.
            {
                if (DalnoLio.Sys.Option.M_IN_HOI_CK != "1" || ExMessageBox.Show(4002, "Có chắc chắn xuất PDF tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    using (System.Windows.Forms.FolderBrowserDialog folder = new System.Windows.Forms.FolderBrowserDialog())
                    {
                        folder.RootFolder = Environment.SpecialFolder.MyComputer;
                        var strResult = folder.ShowDialog();
                        if (strResult == System.Windows.Forms.DialogResult.OK)
                        {
                            lc_save_path_lt = folder.SelectedPath;
                            // The loop runs over the source's table 0 from index 1 up to Count -
                            // 1, and it skips rows whose status is "3".
                            for (int i = 1; i < GridSearch.DSource.Tables[0].Rows.Count; i++)
                            {
                                if (GridSearch.DSource.Tables[0].Rows[i]["status"].ToString() == "3")
                                {
                                    continue;
                                }
                                string lc_stt_rec = GridSearch.DSource.Tables[0].Rows[i]["stt_rec"].ToString();
                                string lcFileName = GetFilePDFName(GridSearch.DSource.Tables[0].Rows[i]);
                                // A list-style report loads the list data for this voucher and
                                // exports it directly, without a copy count.
                                if (GridSearch.IsSelectedInlt)
                                {

                                    LoadDsSourceLT(lc_stt_rec);
                                    GridSearch.V_XuatPdf_LT(lc_save_path_lt, lcFileName, mHwnd);
                                }


                                else if (txtlien.Value != null)
                                {
                                    int irec = 1;
                                    // soLien is computed as in BtnIn_Click, and ShowData is then
                                    // repeated that many times for this voucher before a single
                                    // export.
                                    int soLien = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));

                                    DataRowView drProc = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                                    irec = 1;
                                    while (irec <= soLien)
                                    {
                                        // Filtering tables 0, 1 and 2 on this voucher's stt_rec
                                        // means each export file holds just that voucher.
                                        GridSearch.DSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + lc_stt_rec + "'";
                                        GridSearch.DSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + lc_stt_rec + "'";
                                        GridSearch.DSource.Tables[1].DefaultView.Sort = "stt_rec0";
                                        GridSearch.DSource.Tables[2].DefaultView.RowFilter = "stt_rec= '" + lc_stt_rec + "'";
                                        StartUp.ShowData((drProc["mau"].ToString().ToUpper() == (string)StartupBase.SysObj.GetOption("M_MA_NT0"))
                                                                  , drProc["lan"].ToString().ToUpper()
                                                                  , false
                                                                  , GridSearch.DSource
                                                                  , StartUpTrans.DsTrans.Tables[0].Rows[i]["stt_rec"].ToString());
                                        irec++;
                                    }
                                    StartUpTrans.SetPhIn(DataContext as DataTable);
                                    GridSearch.V_XuatPdf_LT(lc_save_path_lt, lcFileName, mHwnd);
                                }
                            }
                            // This flag is set only after a folder was chosen and the loop
                            // finished, and it gates the offer to open that folder.
                            m_check_exit = true;

                        }
                    }
                }

            }
            if (m_check_exit)
            {
                if (ExMessageBox.Show(3901, "Chương trình đã thực hiện xong, có muốn mở thư mục chứa tệp PDF?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    System.Diagnostics.Process.Start(lc_save_path_lt);
            }
            Close();
        }

        /// <summary>
        /// Previews list-style data for all stt_rec values in the source. It does nothing when no
        /// report row is active, and unlike the other actions it leaves the form open.
        /// </summary>
        private void BtnXemLT_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null) return;
            if (!Report.Checker.IsValidUnit2Print(GridSearch.DSource))
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            LoadDsSourceLT(StartUp.GetSttList(GridSearch.DSource));
            GridSearch.V_XemLT(StartupBase.Ma_ct);
        }


        /// <summary>
        /// Replaces GridSearch.DSource with the set built for the given stt_rec list, then saves
        /// the PhIn settings. Code that runs after this call in the same handler sees the new set.
        /// </summary>
        private void LoadDsSourceLT(string sttlist)
        {
            GridSearch.DSource = StartUp.GetDsSourceLT(GridSearch.DSource, sttlist);
            StartUpTrans.SetPhIn(DataContext as DataTable);
        }

        /// <summary>
        /// BtnXemLT is enabled only when the activated report row's is_rptlt converts to 1.
        /// </summary>
        private void XGReport_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var record = (DataRecord)GridSearch.XGReport.ActiveRecord;
            var dataItem = (record.DataItem as DataRowView);
            BtnXemLT.IsEnabled = Sys.Data.ToInt(dataItem["is_rptlt"]) == 1;
        }
    }
}

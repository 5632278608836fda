/*
 * Prepares the current voucher, or all filtered vouchers, for printing, preview and PDF export,
 * working on a copy of StartUpTrans.DsTrans rather than the original. The constructor builds that
 * copy (dsSource) with extra print columns, filters it to the current stt_rec and hands it to
 * GridSearch. Form_Loaded loads or creates the print-settings row, binds it as DataContext and
 * seeds settings rows for the other vouchers. The output handlers validate the signing date and
 * the voucher's unit (ma_dvcs) and store the settings with SetPhIn. They then either rebuild a
 * continuous-print source through LoadDsSourceInLT, or copy settings into dsSource and pad lines
 * with InsertSubRow, before UpdateEmptyVonToDataPrint and the GridSearch output call. so_dong_in
 * and GridSearch.DSource carry state between these steps.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using SmReport;
using SmVoucherLib;
using System.Windows.Interop;
using System.Windows.Forms;

namespace INSOCTPND
{
    /// <summary>
    /// Interaction logic for FrmIn.xaml
    /// </summary>
    public partial class FrmIn : JalroTra.Form
    {
        /// <summary>
        /// Working copy of the transaction data: table 0 holds voucher headers, table 1 their
        /// detail lines (ordered by stt_rec0). Columns added and values written for printing stay
        /// here and do not reach StartUpTrans.DsTrans.
        /// </summary>
        private DataSet dsSource = new DataSet();
        /// <summary>
        /// Line count passed to InsertSubRow and InsertSubRowLT. It starts from the voucher type's
        /// so_dong_in setting and is re-read from txtso_dong before each output.
        /// </summary>
        private System.Int32 so_dong_in = 1;

        public FrmIn()
        {
            InitializeComponent();

            // The report group comes from the command's rep_file entry. The three handlers wired
            // below drive the preview-button state, double-click preview and design-time sample
            // data.
            GridSearch.ReportGroupName = StartUpTrans.CommandInfo["rep_file"].ToString();
            GridSearch.XGReport.RecordActivated += new EventHandler<RecordActivatedEventArgs>(XGReport_RecordActivated);
            GridSearch.ReportPreviewMouseDoubleClick += new SmReport.ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
            GridSearch.PrepairDesignDsSource += new System.EventHandler(GridSearch_PrepairDesignDsSource);

            // For any value other than "0" the signing date is not typed by the user; Form_Loaded
            // fills it for "1", "2" and "3".
            if (StartUpTrans.Loai_ngay_ky != "0")
                txtNgay_ky.IsEnabled = false;
            // The setting must convert to a 16-bit number; it also becomes so03 of a newly created
            // settings row.
            so_dong_in = Convert.ToInt16(StartUpTrans.DmctInfo["so_dong_in"]);

            string m_VIEW_LT = JalroTra.Sys.Option["M_VIEW_LT"].ToString().Trim();
            // With M_VIEW_LT set to "0" the continuous-preview button is hidden. The window
            // shrinks by the button width plus 12, so an 80-wide button takes 92 off the width.
            // Its grid column collapses to zero width and the button leaves the tab order.
            if (m_VIEW_LT.Equals("0"))
            {

                this.Width = this.Width - BtnXemLT.Width - 12;

                var parent = BtnXemLT.Parent as System.Windows.Controls.Grid;
                var colIndex = Grid.GetColumn(BtnXemLT);
                parent.ColumnDefinitions[colIndex].Width = new GridLength(0);
                BtnXemLT.IsTabStop = false;
            }

            if (StartUpTrans.Loai_ngay_ky != "0")
                txtNgay_ky.IsEnabled = false;

            // DataSet.Copy duplicates both schema and rows, so everything below edits only the
            // copy.
            dsSource = StartUpTrans.DsTrans.Copy();
            StartUp.GetDmnt(dsSource);
            // Tạo cột so_lien cho các phiếu

            DataColumn col = new DataColumn("so_lien", typeof(System.Int32));
            // Every header row starts with one copy. The print handlers overwrite the current
            // voucher's value with the computed pass count.
            col.DefaultValue = 1;
            dsSource.Tables[0].Columns.Add(col);


            // Count of original documents, filled from txtctu0 before output.
            col = new DataColumn("so_ct_goc", typeof(System.Int32));
            col.DefaultValue = 0;
            dsSource.Tables[0].Columns.Add(col);

            // Tạo cột stt
            col = new DataColumn("stt", typeof(System.Int32));
            // Line number used by the report; it has no default and is filled by the loop below
            // for the current voucher only.
            dsSource.Tables[1].Columns.Add(col);
            // Tạo một số cột cần in
            if (!dsSource.Tables[0].Columns.Contains("ngay_ky_phieu"))
                dsSource.Tables[0].Columns.Add("ngay_ky_phieu", typeof(System.DateTime));
            // These print fields are added only when the copied header table lacks them, so
            // existing data is kept.
            if (!dsSource.Tables[0].Columns.Contains("nguoi_lap_phieu"))
                dsSource.Tables[0].Columns.Add("nguoi_lap_phieu");
            if (!dsSource.Tables[0].Columns.Contains("nguoi_giao_hang"))
            {
                col = new DataColumn("nguoi_giao_hang");
                // The default is taken from ong_ba of the current voucher, not from each row's own
                // ong_ba, so every header row gets that one value.
                col.DefaultValue = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ong_ba"];
                dsSource.Tables[0].Columns.Add(col);
            }

            if (!dsSource.Tables[0].Columns.Contains("ho_ten_thukho"))
                dsSource.Tables[0].Columns.Add("ho_ten_thukho");

            // Both views are narrowed to the current voucher, so DefaultView[0] of table 0 is that
            // voucher's header in the handlers below. Its detail lines are sorted by stt_rec0.
            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.Sort = "stt_rec0 ASC";

            // Numbers the visible lines in sort order: three lines get 1, 2 and 3.
            int j = 1;
            foreach (DataRowView item in dsSource.Tables[1].DefaultView)
            {
                item["stt"] = j;
                j++;
            }

            // GridSearch holds this same DataSet object, so later edits to dsSource show in the
            // report until LoadDsSourceInLT replaces GridSearch.DSource.
            GridSearch.DSource = dsSource;

            #region -> Chữ ký
            // The caption comes from system variable M_EXPORT_SIGN: GetSysVar when M_LAN is "V",
            // otherwise GetSysVar2.
            if (StartUpTrans.M_LAN.Equals("V"))
                btnExport.Content = StartupBase.SysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            else
                btnExport.Content = StartupBase.SysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
            #endregion

            // Asking GetDsSourceLT for "NONE" is used only to learn the continuous-print layout.
            // Each column it has that Table1 lacks is added with the same data type, so the
            // continuous report's fields also exist in this data.
            DataTable dt = StartUp.GetDsSourceLT(GridSearch.DSource, "NONE").Tables[0];

            foreach (DataColumn dc in dt.Columns)
            {
                if (!dsSource.Tables["Table1"].Columns.Contains(dc.ColumnName))
                    dsSource.Tables["Table1"].Columns.Add(dc.ColumnName, dc.DataType);
            }
            if (!dsSource.Tables["Table1"].Columns.Contains("ho_ten_thukho"))
                dsSource.Tables["Table1"].Columns.Add("ho_ten_thukho");

        }
        /// <summary>
        /// Enables the continuous-preview button only when the activated row's is_rptlt converts to
        /// 1; any other value, including empty, disables it. The active record is taken to be a
        /// data record.
        /// </summary>
        private void XGReport_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataRecord dr = GridSearch.XGReport.ActiveRecord as DataRecord;
            DataRowView drv = dr.DataItem as DataRowView;
            BtnXemLT.IsEnabled = JalroTra.Sys.Data.ToInt(drv["is_rptlt"]) == 1;
        }


        /// <summary>
        /// Binds the print-settings row. A fresh row is built only when GetPhIn returns no rows,
        /// and the signing date is then refreshed on every load.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                #region Cặp key VI -EN
                // The title text is passed through LorlaNor.SysFunc.Cat_Dau before display.
                Title = LorlaNor.SysFunc.Cat_Dau(Title);
                #endregion

                DataTable dt = StartUpTrans.GetPhIn();
                DataRow drPhin = null;
                // A new settings row is seeded by UpdateDefaultPhIn and then filled for the
                // current voucher. gc02 and gc03 are later copied into nguoi_giao_hang and
                // ho_ten_thukho through the "nguoi_giao_hang=gc02;ho_ten_thukho=gc03" mapping.
                if (dt.Rows.Count == 0)
                {
                    drPhin = dt.NewRow();
                    StartUpTrans.UpdateDefaultPhIn(drPhin);

                    drPhin["ma_ct"] = StartUpTrans.Ma_ct;
                    drPhin["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                    drPhin["so01"] = 0;
                    // The copy count falls back to 1 when the voucher type has no so_lien value.
                    drPhin["so02"] = StartUpTrans.DmctInfo["so_lien"] == DBNull.Value ? 1 : StartUpTrans.DmctInfo["so_lien"];
                    drPhin["so03"] = so_dong_in;
                    drPhin["gc02"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ong_ba"].ToString();
                    // The storekeeper comes from the warehouse of the first visible detail line;
                    // with no detail lines GetThu_kho receives an empty code.
                    string _ma_kho_i = "";
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                        _ma_kho_i = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_kho_i"].ToString().Trim();
                    drPhin["gc03"] = StartUpTrans.GetThu_kho(_ma_kho_i);
                    dt.Rows.Add(drPhin);
                }
                // From here on row 0 is edited and bound, whether it was just created or already
                // stored.
                drPhin = dt.Rows[0];

                // Loai_ngay_ky "1" takes ngay_lct, "2" takes ngay_ct and "3" takes today's date
                // without time. Any other value, such as "0", keeps the stored date and leaves the
                // date box editable.
                switch (StartUpTrans.Loai_ngay_ky)
                {
                    case "1":
                        drPhin["ngay_ky_phieu"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_lct"];
                        break;
                    case "2":
                        drPhin["ngay_ky_phieu"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                        break;
                    case "3":
                        drPhin["ngay_ky_phieu"] = DateTime.Now.Date;
                        break;
                }

                // Runs before binding so PhinInfo already has a row for every voucher when
                // continuous output reads it.
                UpdateToPhin_Inlt();

                // The output handlers read the settings back from DataContext and pass them to
                // SetPhIn, so the bound table and the saved settings stay the same object.
                this.DataContext = dt;

                txtctu0.Focus();
            }
            catch (Exception ex)
            {
                // Errors are logged and the form stays open without bound settings.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Creates settings rows in PhinInfo for header rows of DsTrans that have none yet, using
        /// the same defaults Form_Loaded uses but with each voucher's own values.
        /// </summary>
        private void UpdateToPhin_Inlt()
        {
            // Scans all header rows, not just the filtered view, and skips blank stt_rec and any
            // stt_rec already in PhinInfo (compared after trimming). With vouchers A, B and C and
            // a row only for A, rows for B and C are built.
            var srcSource = DataTableExtensions.AsEnumerable(StartUpTrans.DsTrans.Tables[0])
                .Where(x => x["stt_rec"].ToString().Trim() != "" && !Enumerable.Cast<DataRow>(StartUpTrans.PhinInfo.Rows).Any(y => x["stt_rec"].ToString().Trim() == y["stt_rec"].ToString().Trim()))
                .Select(x =>
                {
                    DataRow dr = StartUpTrans.PhinInfo.NewRow();
                    string[] columns = new[] { "stt_rec", "ma_ct", "so01", "so02", "so03", "gc02", "gc03", "nguoi_lap_phieu", "ngay_ky_phieu" };
                    foreach (var columnName in columns)
                    {
                        switch (columnName)
                        {
                            case "stt_rec":
                                dr[columnName] = x[columnName];
                                break;
                            case "ma_ct":
                                dr[columnName] = StartUpTrans.Ma_ct;
                                break;
                            case "so01":
                                dr[columnName] = 0;
                                break;
                            case "so02":
                                dr[columnName] = StartUpTrans.DmctInfo["so_lien"] == DBNull.Value ? 1 : StartUpTrans.DmctInfo["so_lien"];
                                break;
                            case "so03":
                                dr[columnName] = so_dong_in;
                                break;
                            case "gc02":
                                dr[columnName] = x["ong_ba"].ToString();
                                break;
                            case "gc03":
                                // gc03 is set only when the detail table has ma_kho_i. The
                                // warehouse comes from that voucher's first detail line by trimmed
                                // stt_rec, and an empty code is used when it has no lines.
                                if (StartUpTrans.DsTrans.Tables[1].Columns.Contains("ma_kho_i"))
                                {
                                    var _ma_kho_i = "";
                                    var srcDetail = DataTableExtensions.AsEnumerable(StartUpTrans.DsTrans.Tables[1])
                                        .Where(z => x["stt_rec"].ToString().Trim() == z["stt_rec"].ToString().Trim());
                                    if (Enumerable.Count(srcDetail) > 0)
                                        _ma_kho_i = srcDetail.FirstOrDefault()["ma_kho_i"].ToString().Trim();
                                    dr[columnName] = StartUpTrans.GetThu_kho(_ma_kho_i);
                                }
                                break;
                            case "ngay_ky_phieu":
                                // The same date rule as Form_Loaded, but it reads the dates of the
                                // voucher row being processed.
                                switch (StartUpTrans.Loai_ngay_ky)
                                {
                                    case "1":
                                        dr["ngay_ky_phieu"] = x["ngay_lct"];
                                        break;
                                    case "2":
                                        dr["ngay_ky_phieu"] = x["ngay_ct"];
                                        break;
                                    case "3":
                                        dr["ngay_ky_phieu"] = DateTime.Now.Date;
                                        break;
                                }
                                break;
                            case "nguoi_lap_phieu":
                                // The current user's Comment becomes the preparer's name only when
                                // the user is flagged La_nguoi_lap_phieu; otherwise the field is
                                // left unset.
                                if (Sys.User.La_nguoi_lap_phieu)
                                    dr["nguoi_lap_phieu"] = Sys.User.Comment;
                                break;
                        }
                    }
                    // ToArray builds every row before the merge, so the "already in PhinInfo" test
                    // sees only rows that existed before this call.
                    return dr;
                }).ToArray();
            // CopyToDataTable throws on an empty sequence, hence the count check. The merge does
            // not preserve existing changes and ignores columns PhinInfo lacks.
            if (srcSource.Count() > 0)
                StartUpTrans.PhinInfo.Merge(srcSource.CopyToDataTable(), false, MissingSchemaAction.Ignore);
        }

        /// <summary>
        /// Prints the current voucher. When licensing is by unit, its trimmed ma_dvcs must equal
        /// the current unit, otherwise a message is shown and nothing prints.
        /// </summary>
        private void BtnIn_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            if (SmReport.Report.Checker.IsLicByUnit())
                if (dsSource.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim())
                {
                    ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", 
                        MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return;
                }
            so_dong_in = (int)txtso_dong.nValue;
            StartUpTrans.SetPhIn(this.DataContext as DataTable);
            // Continuous form: the voucher is rebuilt into the continuous layout and printed once,
            // then the form closes.
            if (GridSearch.IsSelectedInlt)//Phiếu ở dạng in liên tục
            {
                LoadDsSourceInLT(dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString());

                UpdateEmptyVonToDataPrint();
                GridSearch.V_In(1);
                this.Close();
            }
            else
            {
                // With no copy count entered nothing is printed, but the form still closes.
                if (txtlien.Value != null)
                {
                    StartUpTrans.UpdateFromPhIn(this.DataContext as DataTable, dsSource.Tables[0].DefaultView[0].Row,
                        "nguoi_giao_hang=gc02;ho_ten_thukho=gc03");

                    dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                    //get so lien hiện đang nhập
                    short n = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));
                    dsSource.Tables[0].DefaultView[0]["so_lien"] = n;

                    for (int i = 1; i <= n; i++)
                    {
                        // Each pass pads the detail lines to so_dong_in, then renumbers every row
                        // now visible in the detail view before blanking cost figures and
                        // printing.
                        GridSearch.InsertSubRow(dsSource.Tables[1], so_dong_in);
                        int j = 1;
                        foreach (DataRowView item in dsSource.Tables[1].DefaultView)
                        {
                            item["stt"] = j;
                            j++;
                        }
                        UpdateEmptyVonToDataPrint();
                        GridSearch.V_In(1);
                    }
                }

                this.Close();
            }
        }

        /// <summary>
        /// Prints every voucher in the filtered grid. The unit check covers the whole DSource, and
        /// a confirmation defaulting to No is asked when M_IN_HOI_CK is 1.
        /// </summary>
        private void BtnInLT_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            if (!SmReport.Report.Checker.IsValidUnit2Print(GridSearch.DSource))
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", 
                    MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }
            if (txtlien.Value != null)
            {
                if (StartUpTrans.M_IN_HOI_CK == 1)
                {
                    var k = ExMessageBox.Show(415, "Có chắc chắn in tất cả các chứng từ đã được lọc ?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                    if (k == MessageBoxResult.No)
                        return;
                }

                so_dong_in = (int)txtso_dong.nValue;
                StartUpTrans.SetPhIn(this.DataContext as DataTable);
                if (GridSearch.IsSelectedInlt)//Phiếu ở dạng in liên tục
                {
                    // Continuous form: all filtered stt_rec values go into one rebuilt source and
                    // one print job.
                    LoadDsSourceInLT(StartUp.GetSttList(GridSearch.DSource));
                    UpdateEmptyVonToDataPrint();
                    GridSearch.V_In(1);
                    this.Close();
                    return;
                }
                else
                {
                    StartUpTrans.UpdateFromPhIn(this.DataContext as DataTable, dsSource.Tables[0].DefaultView[0].Row,
                        "nguoi_giao_hang=gc02;ho_ten_thukho=gc03");
                    // Row index into DsTrans whose stt_rec is used after the loops to re-filter
                    // DsTrans's header and detail views, sorted by stt_rec0.
                    int row = FrmINSOCTPND.iRow;

                    //Undate so_ct_goc
                    for (int i = 0; i < dsSource.Tables[0].Rows.Count; i++)
                        dsSource.Tables[0].Rows[i]["so_ct_goc"] = txtctu0.Text;
                    // so_ct_goc has just been written to every header row; AcceptChanges then
                    // marks those rows as unchanged.
                    dsSource.Tables[0].AcceptChanges();

                    //get so lien hiện đang nhập
                    short n = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));
                    dsSource.Tables[0].DefaultView[0]["so_lien"] = n;

                    // For each header row the loop visits, the views are re-filtered to that
                    // voucher and the voucher is printed n times. Two vouchers with n = 2 give
                    // four print jobs.
                    for (int a = 1; a < StartUpTrans.DsTrans.Tables[0].Rows.Count; a++)
                    {
                        for (int i = 1; i <= n; i++)
                        {
                            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[a]["stt_rec"].ToString() + "'";
                            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[a]["stt_rec"].ToString() + "'";
                            dsSource.Tables[1].DefaultView.Sort = "stt_rec0 ASC";

                            int j = 1;
                            // Only lines with a non-blank ma_vt are numbered. Lines item, blank,
                            // item get 1, their old value, then 2.
                            foreach (DataRowView item in dsSource.Tables[1].DefaultView)
                            {
                                if (!string.IsNullOrEmpty(item["ma_vt"].ToString().Trim()))
                                {
                                    item["stt"] = j;
                                    j++;
                                }
                            }

                            GridSearch.InsertSubRow(dsSource.Tables[1], so_dong_in);
                            UpdateEmptyVonToDataPrint();
                            GridSearch.V_In(1);
                        }
                    }
                    //undate lại bản gốc
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[row]["stt_rec"].ToString() + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[row]["stt_rec"].ToString() + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0 ASC";
                }
            }
            this.Close();
        }

        /// <summary>
        /// Previews the current voucher with the same validation as printing, but the form stays
        /// open and no copy count is applied.
        /// </summary>
        private void BtnXem_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            if (SmReport.Report.Checker.IsLicByUnit())
                if (dsSource.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim())
                {
                    ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", 
                        MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return;
                }
            so_dong_in = (int)txtso_dong.nValue;
            StartUpTrans.SetPhIn(this.DataContext as DataTable);
            // Continuous form: the voucher is rebuilt into the continuous layout before preview.
            if (GridSearch.IsSelectedInlt)//Phiếu ở dạng in liên tục
            {
                LoadDsSourceInLT(dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString());

                UpdateEmptyVonToDataPrint();
                GridSearch.V_Xem();
            }
            else
            {
                //Undate so_ct_goc
                dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                // Non-continuous form: lines are padded once and the settings fields copied into
                // the header before preview.
                GridSearch.InsertSubRow(dsSource.Tables[1], so_dong_in);
                StartUpTrans.UpdateFromPhIn(this.DataContext as DataTable, dsSource.Tables[0].DefaultView[0].Row,
                    "nguoi_giao_hang=gc02;ho_ten_thukho=gc03");
                UpdateEmptyVonToDataPrint();
                GridSearch.V_Xem();
            }
        }
        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void GridSearch_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// LostFocus can come from an element inside the editor, so the value is stored only when
        /// focus has left the whole control. An empty or null value becomes 0 before it is written
        /// to so_ct_goc of the current header.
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
        /// An empty copy count is stored as 0, which makes the print loops compute zero passes.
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
        /// Exports one PDF with signature, and only when exactly one header row is visible;
        /// otherwise the click does nothing.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            if (dsSource.Tables[0].DefaultView.Count == 1)
            {
                if (SmReport.Report.Checker.IsLicByUnit())
                    if (dsSource.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim())
                    {
                        ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", 
                            MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        return;
                    }

                so_dong_in = (int)txtso_dong.nValue;
                StartUpTrans.SetPhIn(this.DataContext as DataTable);
                // The file name is built from the current header row by
                // GetFileNameExportWithSignature. The window handle is passed so the export can be
                // tied to this window.
                string fileName = StartUpTrans.GetFileNameExportWithSignature(dsSource.Tables[0].DefaultView[0]);
                var m_Winhelper = new WindowInteropHelper(this).Handle;
                if (GridSearch.IsSelectedInlt)//Phiếu ở dạng in liên tục
                    LoadDsSourceInLT(dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString());
                else
                    StartUpTrans.UpdateFromPhIn(this.DataContext as DataTable, dsSource.Tables[0].DefaultView[0].Row,
                        "nguoi_giao_hang=gc02;ho_ten_thukho=gc03");

                UpdateEmptyVonToDataPrint();
                GridSearch.V_XuatPdf(fileName, m_Winhelper);
            }
        }

        /// <summary>
        /// Stores the settings and then exports every filtered voucher to its own PDF file.
        /// </summary>
        private void btnPDF_lt_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            so_dong_in = (int)txtso_dong.nValue;
            StartUpTrans.SetPhIn(this.DataContext as DataTable);
            ExportPDT_LT();
        }

        /// <summary>
        /// Builds "yyyyMMdd_ma_qs_so_ct" from ngay_ct and the trimmed ma_qs and so_ct, then strips
        /// characters through DeleteSpecialCharacter. ma_qs " AB " and so_ct " 12 " give the
        /// eight-digit date followed by "_AB_12".
        /// </summary>
        public string GetFilePDFName(DataRow dr)
        {
            string exportFileName = "";

            exportFileName = string.Format("{0}_{1}_{2}", Convert.ToDateTime(dr["ngay_ct"]).ToString("yyyyMMdd"),
                dr["ma_qs"].ToString().Trim(), dr["so_ct"].ToString().Trim());


            return LorlaNor.SysFunc.DeleteSpecialCharacter(JalroTra.StartupBase.SysObj, exportFileName);
        }

        /// <summary>
        /// Writes one PDF per voucher into a folder chosen by the user, then offers to open that
        /// folder. The form closes whether or not anything was written.
        /// </summary>
        public void ExportPDT_LT()
        {
            bool isExport = false;
            string path = "";
            if (!SmReport.Report.Checker.IsValidUnit2Print(GridSearch.DSource))
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", 
                    MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }

            var m_Winhelper = new WindowInteropHelper(this).Handle;
            var drv = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            // Files are written only when a folder is chosen and, with M_IN_HOI_CK "1", the user
            // answers Yes. In every other case isExport stays false and the form just closes.
            {
                // With M_IN_HOI_CK other than "1" the export starts at once; otherwise it waits
                // for a Yes to a question that defaults to No.
                if (Sys.Option.M_IN_HOI_CK != "1" || ExMessageBox.Show(4002, "Có chắc chắn xuất PDF tất cả các chứng từ đã được lọc?",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
                    {
                        // The folder browser opens at the My Computer root, and only an OK result
                        // exports anything.
                        folderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;

                        DialogResult result = folderBrowserDialog.ShowDialog();

                        if (result == System.Windows.Forms.DialogResult.OK)
                        {
                            // Copies the gc02 and gc03 settings from PhinInfo into nguoi_giao_hang
                            // and ho_ten_thukho of the header table before the loop.
                            StartUpTrans.UpdateFromPhIn(StartUpTrans.PhinInfo, dsSource.Tables[0],
                                "nguoi_giao_hang=gc02;ho_ten_thukho=gc03");

                            path = folderBrowserDialog.SelectedPath;
                            for (int j = 1; j < dsSource.Tables[0].Rows.Count; j++)
                            {
                                // Rows whose status is "3" are skipped and get no file.
                                if (dsSource.Tables[0].Rows[j]["status"].ToString() == "3")
                                    continue;
                                string sttRec = dsSource.Tables[0].Rows[j]["stt_rec"].ToString();
                                string fileName = GetFilePDFName(dsSource.Tables[0].Rows[j]);
                                // Continuous form: each voucher is rebuilt on its own and exported
                                // under its own file name.
                                if (GridSearch.IsSelectedInlt)//Phiếu ở dạng in liên tục
                                {
                                    LoadDsSourceInLT(sttRec);
                                    UpdateEmptyVonToDataPrint();
                                    GridSearch.V_XuatPdf_LT(path, fileName, m_Winhelper);
                                }
                                else if (txtlien.Value != null)
                                {
                                    int row = FrmINSOCTPND.iRow;

                                    //Undate so_ct_goc
                                    dsSource.Tables[0].Rows[j]["so_ct_goc"] = txtctu0.Text;
                                    dsSource.Tables[0].AcceptChanges();

                                    //get so lien hiện đang nhập
                                    short n = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));
                                    dsSource.Tables[0].DefaultView[0]["so_lien"] = n;

                                    for (int i = 1; i <= n; i++)
                                    {
                                        dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[j]["stt_rec"].ToString() + "'";
                                        dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[j]["stt_rec"].ToString() + "'";
                                        dsSource.Tables[1].DefaultView.Sort = "stt_rec0 ASC";

                                        int k = 1;
                                        foreach (DataRowView item in dsSource.Tables[1].DefaultView)
                                        {
                                            if (!string.IsNullOrEmpty(item["ma_vt"].ToString().Trim()))
                                            {
                                                item["stt"] = k;
                                                k++;
                                            }
                                        }

                                        // InsertSubRow runs once per pass, and one file is written
                                        // per voucher after all passes.
                                        GridSearch.InsertSubRow(dsSource.Tables[1], so_dong_in);
                                    }

                                    // Points GridSearch back at dsSource, since LoadDsSourceInLT
                                    // replaces GridSearch.DSource with a new DataSet.
                                    GridSearch.DSource = dsSource;
                                    UpdateEmptyVonToDataPrint();
                                    GridSearch.V_XuatPdf_LT(path, fileName, m_Winhelper);
                                }
                            }
                            // Set after the loop whether or not any row was exported, so the
                            // open-folder question follows any confirmed folder choice.
                            isExport = true;
                        }
                    }
                }
            }
            if (isExport)
            {
                // On Yes the chosen folder path is passed to Process.Start.
                if (ExMessageBox.Show(3901, "Chương trình đã thực hiện xong, có muốn mở thư mục chứa tệp PDF?",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    System.Diagnostics.Process.Start(path);
            }
            Close();
        }

        /// <summary>
        /// Previews all filtered vouchers in the continuous layout; it does nothing when the grid
        /// has no active record.
        /// </summary>
        private void BtnXemLT_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            if (GridSearch.XGReport.ActiveRecord != null)
            {
                if (!SmReport.Report.Checker.IsValidUnit2Print(GridSearch.DSource))
                {
                    ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", 
                        MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return;
                }
                so_dong_in = (int)txtso_dong.nValue;
                StartUpTrans.SetPhIn(this.DataContext as DataTable);
                LoadDsSourceInLT(StartUp.GetSttList(GridSearch.DSource));
                UpdateEmptyVonToDataPrint();
                GridSearch.V_XemLT(StartUpTrans.Ma_ct);
            }
        }
        /// <summary>
        /// Rebuilds GridSearch.DSource in the continuous layout for one stt_rec, a list from
        /// GetSttList, or "NONE" for structure only. Afterwards GridSearch no longer refers to
        /// dsSource. The button handlers run SetPhIn before calling it.
        /// </summary>
        private void LoadDsSourceInLT(string sttlist)
        {
            // Written before the rebuild because GetDsSourceLT takes the current DSource as its
            // input.
            GridSearch.DSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
            //Cấu trúc GridSearch.DSource có 2 bảng table0 và table1
            GridSearch.DSource = StartUp.GetDsSourceLT(GridSearch.DSource, sttlist);
            // Pads the last table of the rebuilt set to so_dong_in lines.
            GridSearch.InsertSubRowLT(StartUpTrans.Ma_ct, GridSearch.DSource.Tables.Count - 1, so_dong_in);
            //Gan lai thong tin bo sung cho PhinInfo lan 2 de tinh lai
            StartUpTrans.UpdateFromPhIn(StartUpTrans.PhinInfo, GridSearch.DSource.Tables["table1"], "nguoi_giao_hang=gc02;ho_ten_thukho=gc03", true);

        }

        /// <summary>
        /// A double-click in the report preview behaves exactly like the Xem button, validation
        /// included.
        /// </summary>
        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            BtnXem_Click(sender, e);
        }

        /// <summary>
        /// Gives the report designer sample data. The source is rebuilt with "NONE" unless a table
        /// named exactly table1 is present. The four print fields are then added to table1 and
        /// table 0 when missing.
        /// </summary>
        private void GridSearch_PrepairDesignDsSource(object sender, EventArgs e)
        {
            #region -> Tạo một nguồn giả
            if (!GridSearch.DSource.Tables.Contains("table1")
                || GridSearch.DSource.Tables["table1"].TableName != "table1")
            {
                LoadDsSourceInLT("NONE");
            }
            
                if (!GridSearch.DSource.Tables["table1"].Columns.Contains("ngay_ky_phieu"))
                    GridSearch.DSource.Tables["table1"].Columns.Add("ngay_ky_phieu", typeof(System.DateTime));
                if (!GridSearch.DSource.Tables["table1"].Columns.Contains("nguoi_lap_phieu"))
                    GridSearch.DSource.Tables["table1"].Columns.Add("nguoi_lap_phieu");
                if (!GridSearch.DSource.Tables["table1"].Columns.Contains("nguoi_giao_hang"))
                    GridSearch.DSource.Tables["table1"].Columns.Add("nguoi_giao_hang");
                if (!GridSearch.DSource.Tables["table1"].Columns.Contains("ho_ten_thukho"))
                    GridSearch.DSource.Tables["table1"].Columns.Add("ho_ten_thukho");

                if (!GridSearch.DSource.Tables[0].Columns.Contains("ngay_ky_phieu"))
                    GridSearch.DSource.Tables[0].Columns.Add("ngay_ky_phieu", typeof(System.DateTime));
                if (!GridSearch.DSource.Tables[0].Columns.Contains("nguoi_lap_phieu"))
                    GridSearch.DSource.Tables[0].Columns.Add("nguoi_lap_phieu");
                if (!GridSearch.DSource.Tables[0].Columns.Contains("nguoi_giao_hang"))
                    GridSearch.DSource.Tables[0].Columns.Add("nguoi_giao_hang");
                if (!GridSearch.DSource.Tables[0].Columns.Contains("ho_ten_thukho"))
                    GridSearch.DSource.Tables[0].Columns.Add("ho_ten_thukho");

            #endregion
        }

        #region -> Function
        /// <summary>
        /// Only the signing-date editor is validated. An invalid date shows a message and stops the
        /// calling action.
        /// </summary>
        private bool CheckValid()
        {
            if (!txtNgay_ky.IsValueValid)
            {
                ExMessageBox.Show(2024, "Ngày ký không hợp lệ!", 
                    MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.OK);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Zeroes the price and amount columns in every table of the current GridSearch.DSource,
        /// whichever DataSet it is at that point. Handlers call it just before each output.
        /// </summary>
        private void UpdateEmptyVonToDataPrint()
        {
            DataSet ds = GridSearch.DSource;
            var columns = new[] { "gia", "gia_nt", "tien_nt", "tien", "t_tien_nt", "t_tien" };
            //Trắng dữ liệu vốn
            foreach (DataTable dt in ds.Tables)
            {

                DataRow[] listRowUse = dt.Rows.Cast<DataRow>().ToArray();
                foreach (string c in columns)
                {
                    if (dt.Columns.Contains(c))
                        foreach (var r in listRowUse)
                        {
                            // A row is cleared when its table has no stt_rec0, when its trimmed
                            // stt_rec0 is not "999", or when the column is a t_ total. A "999" row
                            // keeps gia and tien but gets t_tien 0, while a "001" row is zeroed in
                            // every listed column.
                            if ((!dt.Columns.Contains("stt_rec0") || r["stt_rec0"].ToString().Trim() != "999") || c.StartsWith("t_"))
                                r[c] = 0;
                        }
                }
            }
        }
        #endregion
    }
}

/*
 * A print-options window for the current voucher, driven by the report grid GridSearch. The
 * constructor works on a copy of StartUpTrans.DsTrans, adds print-only columns, filters both
 * tables to the current stt_rec and appends a TableInfo table. Form_Loaded binds the ph_in options
 * table as DataContext. View and BtnIn print one voucher, and BtnInLT prints every row of the
 * copied table. Before each output they set so_lien and the "BẢN SAO" marker in ban_sao, and
 * InsertRowCT pads the detail table to so_dong_in lines. After printing, ph_in is written back
 * with StartUpTrans.SetPhIn, and for nd51 templates sl_in is updated.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using SmVoucherLib;

namespace INCTPXE
{
    /// <summary>
    /// Class FrmIn.
    /// Implements the <see cref="JalroTra.Form" />
    /// Implements the <see cref="System.Windows.Markup.IComponentConnector" />
    /// </summary>
    /// <seealso cref="JalroTra.Form" />
    /// <seealso cref="System.Windows.Markup.IComponentConnector" />
    public partial class FrmIn
    {
        /// <summary>
        /// Holds the copy of StartUpTrans.DsTrans that is handed to GridSearch. Tables[0] is the
        /// header, Tables[1] the details and Tables[2] the TableInfo built by CreateTableInfo.
        /// </summary>
        DataSet dsSource = new DataSet();

        /// <summary>
        /// The so dong in
        /// </summary>
        int so_dong_in = 1;

        /// <summary>
        /// The is nd51
        /// </summary>
        bool IsND51 = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="FrmIn"/> class.
        /// </summary>
        /// <param name="isND51">if set to <c>true</c> [is nd51].</param>
        public FrmIn(bool isND51)
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            
            GridSearch.LocalSysObj = StartupBase.SysObj;

            // Kept for Form_Loaded, which copies so_lien_hd into ph_in.so02 only when this flag is
            // set.
            IsND51 = isND51;
            if (isND51)
            {
                // With isND51 the template group comes from the ma_file field of the current
                // voucher. Otherwise it comes from rep_file in CommandInfo.
                GridSearch.ReportGroupName = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_file"].ToString();
            }
            else
            {
                GridSearch.ReportGroupName = StartUpTrans.CommandInfo["rep_file"].ToString();
            }

            // The dataset is copied so the columns and filler rows added below stay out of
            // StartUpTrans.DsTrans.
            dsSource = StartUpTrans.DsTrans.Copy();

            // so_lien holds the copy number being printed. It is rewritten before each
            // GridSearch.V_In call.
            var col = new DataColumn("so_lien", typeof(System.Int32));
            col.DefaultValue = 1;
            dsSource.Tables[0].Columns.Add(col);

            col = new DataColumn("so_ct_goc", typeof(System.Int32));
            col.DefaultValue = 0;
            dsSource.Tables[0].Columns.Add(col);

            // ban_sao starts empty. Only the print and view code sets it to "BẢN SAO".
            col = new DataColumn("ban_sao", typeof(System.String));
            col.DefaultValue = "";
            dsSource.Tables[0].Columns.Add(col);

            // tag = 1 marks the blank filler rows that InsertRowCT adds. Real detail rows keep the
            // default 0.
            col = new DataColumn("tag", typeof(System.Int32));
            col.DefaultValue = 0;
            dsSource.Tables[1].Columns.Add(col);

            col = new DataColumn("stt", typeof(System.String));
            col.DefaultValue = "";
            dsSource.Tables[1].Columns.Add(col);

            // Both views are narrowed to the voucher current in StartUpTrans.DsTrans, so
            // DefaultView[0] of Tables[0] is that voucher's header below.
            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";

            // This is added after the copy, so TableInfo exists only in dsSource and becomes
            // Tables[2].
            dsSource.Tables.Add(CreateTableInfo().Copy());
            GridSearch.DSource = dsSource;
            GridSearch.ReportPreviewMouseDoubleClick += GridSearch_ReportPreviewMouseDoubleClick;
            GridSearch.XGReport.RecordActivated += XGReport_RecordActivated;
        }

        /// <summary>
        /// Handles the Loaded event of the Form control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            Title = SysFunc.Cat_Dau(Title);

            // GetPhIn returns the saved print options. A missing record is replaced by a default
            // row holding so01 = 0 for this ma_ct and stt_rec.
            var ph_in = StartUpTrans.GetPhIn();
            if (ph_in.Rows.Count == 0)
            {
                DataRow dr = ph_in.NewRow();
                dr["ma_ct"] = StartUpTrans.Ma_ct;
                dr["stt_rec"] = dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                dr["so01"] = 0;
                ph_in.Rows.Add(dr);
            }

            // The so02 override is applied only when exactly one options row exists.
            if (ph_in.Rows.Count == 1)
            {
                var row = ph_in.Rows[0];
                if (IsND51)
                {
                    row["so02"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"].ToString().Trim();
                }
            }

            so_dong_in = Convert.ToInt16(StartUpTrans.DmctInfo["so_dong_in"]);

            // Binding ph_in here lets BtnIn, BtnInLT and View hand the same table back to
            // StartUpTrans.SetPhIn.
            DataContext = ph_in;

            txtctu0.Focus();
        }

        /// <summary>
        /// Handles the RecordActivated event of the XGReport control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RecordActivatedEventArgs"/> instance containing the event data.</param>
        private void XGReport_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            // Group or header records carry no DataRowView. Those records leave txtlien unchanged.
            if (GridSearch.XGReport.ActiveRecord == null
                || GridSearch.XGReport.ActiveRecord.RecordType != RecordType.DataRecord)
            {
                return;
            }

            var rowView = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            var nd51 = rowView["nd51"].ToString();
            // For nd51 templates the number of copies is fixed to so_lien_hd and cannot be edited.
            // Other templates start from the so_lien default in DmctInfo and stay editable.
            if (nd51 == "1")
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
        /// Creates the table information.
        /// </summary>
        /// <returns>DataTable.</returns>
        private DataTable CreateTableInfo()
        {
            // Builds a one-row table that exposes the company name system variable M_Ten_CTY to
            // the report.
            DataTable tb = new DataTable();
            tb.TableName = "TableInfo";

            DataColumn col = new DataColumn("M_Ten_CTY", typeof(System.String));
            col.DefaultValue = StartupBase.SysObj.GetSysVar("M_Ten_CTY").ToString();
            tb.Columns.Add(col);

            // The row is created after the column's DefaultValue is set, so the new row picks up
            // the company name.
            DataRow row = tb.NewRow();
            tb.Rows.Add(row);

            return tb;
        }

        /// <summary>
        /// Insert row CT
        /// </summary>
        /// <param name="nd51">The nd51.</param>
        private void InsertRowCT(string nd51)
        {
            // Kiểm tra xem có dòng trống để điền tổng cộng đã
            var _rows = dsSource.Tables[1].DefaultView.ToTable().Select("tag = 1");
            // The check runs on the filtered view, so it applies only to the current stt_rec. Once
            // filler rows exist for that voucher, later calls do not renumber or pad again.
            if (_rows.Count() > 0)
            {
                return;
            }

            var stt_rec = dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString();

            int stt = 1;
            // Numbers the visible detail rows 1, 2, 3… in view order into stt.
            foreach (DataRowView rowView in dsSource.Tables[1].DefaultView)
            {
                rowView["stt"] = stt;
                stt++;
            }

            var nRows = dsSource.Tables[1].DefaultView.Count;
            // Example: with 3 detail rows and so_dong_in = 10, rows for i = 3..9 are added, giving
            // 7 blank rows with tag = 1. With 10 or more rows nothing is added.
            if (nRows < so_dong_in)
            {
                for (int i = nRows; i < so_dong_in; i++)
                {
                    DataRow _newRow = dsSource.Tables[1].NewRow();
                    _newRow["stt_rec"] = stt_rec;
                    _newRow["tag"] = 1;
                    dsSource.Tables[1].Rows.Add(_newRow);
                }
            }

            // Reapplies the filter on the current stt_rec after the rows are added. The dataset is
            // then passed to GridSearch again.
            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

            GridSearch.DSource = dsSource;
        }

        /// <summary>
        /// Handles the Click event of the BtnIn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void BtnIn_Click(object sender, RoutedEventArgs e)
        {
            // Without a selected template nothing happens, and the window stays open.
            if (GridSearch.XGReport.ActiveRecord == null)
            {
                return;
            }
            
            // If txtlien has no value, nothing is printed and the window just closes.
            if (txtlien.Value != null)
            {
                int sl_in = Convert.ToInt16(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"]);
                var rowView = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                var nd51 = rowView["nd51"].ToString();
                // sl_in > 0 on an nd51 template means the invoice was already printed. Printing
                // again needs a Yes answer and a successful FrmLogin. Either refusal returns
                // without closing the window.
                if (nd51 == "1" && sl_in > 0)
                {
                    if (ExMessageBox.Show(1140, StartupBase.SysObj, "Hóa đơn đã được in, có muốn in lại hay không?", "",
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        return;
                    }
                    var fLogin = new FrmLogin();
                    fLogin.ShowDialog();
                    if (!fLogin.IsLogined)
                    {
                        return;
                    }
                }

                int i;
                // so_lien_da_in is the copy count StartUpTrans.GetSo_lien returns for this
                // template and voucher. sao is the voucher's so_lien_hd, and so_lien is the
                // so_lien_xac_minh setting. A value that fails to parse leaves sao or so_lien at
                // 0.
                int sao = 0, so_lien = 0, so_lien_da_in = Convert.ToInt32(StartUpTrans.GetSo_lien(GridSearch.XGReport.ActiveRecord as DataRecord, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()));

                int.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString(), out sao);
                int.TryParse(StartUpTrans.DmctInfo["so_lien_xac_minh"].ToString(), out so_lien);

                // When more copies were printed than so_lien_hd, the marker is set once here. The
                // loop below never clears it, so every copy prints as "BẢN SAO".
                if (so_lien_da_in > sao)
                {
                    dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                }

                // In liên hiện tại
                for (i = 1; i <= Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value))); i++)
                {
                    dsSource.Tables[0].DefaultView[0]["so_lien"] = i;

                    if (so_lien_da_in <= sao)
                    {
                        // Example: so_lien_da_in = 1 and sao = 2. For i = 1, 1 <= 1, so the copy
                        // is marked. For i = 2, 2 > 1 and 2 <= 2, so ban_sao is cleared.
                        if (i <= so_lien_da_in || i > sao)  // Là liên đã in hoặc những liên được thêm vào, không thuộc sao.
                        {
                            dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                        }
                        else
                        {
                            dsSource.Tables[0].DefaultView[0]["ban_sao"] = "";
                        }
                    }
                    InsertRowCT(nd51);
                    // The second argument is true only for copies numbered up to so_lien_xac_minh
                    // that carry no "BẢN SAO" marker.
                    GridSearch.V_In(1, (so_lien >= i && string.IsNullOrEmpty(dsSource.Tables[0].DefaultView[0]["ban_sao"].ToString())));
                }

                // The printed count is stored only for nd51 templates after a successful print.
                // The cached sl_in is then refreshed, so the next BtnIn asks before reprinting.
                if (nd51 == "1" && GridSearch.PrintSuccess)
                {
                    string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                    StartUpTrans.UpdateSl_in(stt_rec, rowView["id"].ToString(), txtlien.Text);
                    // cập nhật lại dsTran
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"] = StartUpTrans.GetSl_in(stt_rec);
                }
                StartUpTrans.SetPhIn(DataContext as DataTable);
            }

            Close();
        }

        /// <summary>
        /// Handles the Click event of the BtnInLT control. In liên tục
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void BtnInLT_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null)
            {
                return;
            }
            var rowView = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            var nd51 = rowView["nd51"].ToString();
            // Templates with nd51 = "1" are refused for batch printing when StartUp.IsQLHD is set.
            if (StartUp.IsQLHD && nd51 == "1")
            {
                ExMessageBox.Show(1145, StartupBase.SysObj, "Có chứng từ thuộc mẫu hóa đơn tự in, không in liên tục được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // With option M_IN_HOI_CK "1" the batch runs only when the user answers Yes.
            // Otherwise the form closes without printing.
            if (StartupBase.SysObj.GetOption("M_IN_HOI_CK").ToString() != "1"
                || ExMessageBox.Show(1150, StartupBase.SysObj, "Có chắc chắn in tất cả các chứng từ đã được lọc?", "",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                if (txtlien.Value != null)
                {
                    int i;
                    var rows = new List<int>();
                    // Index of the row to restore the view filters to after the batch. It is read
                    // from FrmINCTPXE.iRow.
                    int focuseRow = INCTPXE.FrmINCTPXE.iRow;
                    i = 1;
                    bool hasPrint = false;
                    // The copy count is computed once from the active template, the same way as in
                    // BtnIn, and used for every voucher.
                    int lien = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));
                    int so_lien = 0;
                    int.TryParse(StartUpTrans.DmctInfo["so_lien_xac_minh"].ToString(), out so_lien);

                    // Copies form the outer loop, so all vouchers print copy 1 before any voucher
                    // prints copy 2.
                    for (; i <= lien; i++)
                    {
                        // j starts at 1, and rows[j - 1] holds the already-printed count for row
                        // j. The list is filled only on the first pass (i == 1).
                        for (int j = 1; j < dsSource.Tables[0].Rows.Count; j++)
                        {
                            string stt_rec = dsSource.Tables[0].Rows[j]["stt_rec"].ToString();
                            // Each voucher is brought into DefaultView[0] by refiltering both
                            // tables, which also selects its detail rows for InsertRowCT.
                            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

                            if (i == 1)
                            {
                                rows.Add(Convert.ToInt32(StartUpTrans.GetSo_lien(GridSearch.XGReport.ActiveRecord as DataRecord, stt_rec)));
                            }
                            // Rows with status "3" are neither marked nor printed.
                            if (dsSource.Tables[0].Rows[j]["status"].ToString() != "3")
                            {
                                int so_lien_da_in = rows[j - 1];
                                int sao = 0;
                                int.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString(), out sao);

                                // Uses the same "BẢN SAO" rule as BtnIn, but ban_sao is set on
                                // every pass here, including when so_lien_da_in > sao.
                                if (so_lien_da_in > sao)
                                {
                                    dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                                }
                                else
                                {
                                    if (i <= so_lien_da_in || i > sao)  // Là liên đã in hoặc những liên được thêm vào, không thuộc sao.
                                    {
                                        dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                                    }
                                    else
                                    {
                                        dsSource.Tables[0].DefaultView[0]["ban_sao"] = "";
                                    }
                                }

                                // so_lien receives the total copy count lien here, not the pass
                                // number i.
                                dsSource.Tables[0].DefaultView[0]["so_lien"] = lien;
                                int sl_in = Convert.ToInt16(StartUpTrans.DsTrans.Tables[0].Rows[j]["sl_in"]);
                                // hasPrint makes the reprint prompt and login appear at most once
                                // per batch. A No or a failed login returns with the filters left
                                // on that voucher and the window open.
                                if (nd51 == "1" && sl_in > 0 && !hasPrint)
                                {
                                    if (ExMessageBox.Show(1155, StartupBase.SysObj, "Hóa đơn đã được in, có muốn in lại hay không?", "",
                                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                    {
                                        return;
                                    }
                                    var fLogin = new FrmLogin();
                                    fLogin.ShowDialog();
                                    if (!fLogin.IsLogined)
                                    {
                                        return;
                                    }
                                    hasPrint = true;
                                }

                                InsertRowCT(nd51);
                                GridSearch.V_In(1, (so_lien >= i && string.IsNullOrEmpty(dsSource.Tables[0].DefaultView[0]["ban_sao"].ToString())));
                                // sl_in is updated only after the first pass prints successfully.
                                // The id passed comes from the active template record, not from
                                // the voucher row.
                                if (nd51 == "1" && i == 1 && GridSearch.PrintSuccess)
                                {
                                    StartUpTrans.UpdateSl_in(stt_rec, rowView["id"].ToString(), txtlien.Text);
                                    StartUpTrans.DsTrans.Tables[0].Rows[j]["sl_in"] = StartUpTrans.GetSl_in(stt_rec);
                                }
                            }
                        }

                    }

                    // Moves the filters back to the voucher at focuseRow so dsSource points at it
                    // again.
                    dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[focuseRow]["stt_rec"].ToString() + "'";
                    dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[focuseRow]["stt_rec"].ToString() + "'";
                    StartUpTrans.SetPhIn(DataContext as DataTable);
                }
            }

            Close();
        }

        /// <summary>
        /// Handles the Click event of the BtnXem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void BtnXem_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null)
            {
                return;
            }

            View();
        }

        /// <summary>
        /// Views this instance.
        /// </summary>
        private void View()
        {
            // Preview marks the output as "BẢN SAO" whenever GetSo_lien reports any copy already
            // printed. A count of 0 leaves ban_sao unchanged.
            var rowView = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            string nd51 = rowView["nd51"].ToString();

            int so_lien_da_in = Convert.ToInt32(StartUpTrans.GetSo_lien(GridSearch.XGReport.ActiveRecord as DataRecord, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()));
            if (so_lien_da_in > 0)
            {
                dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
            }

            // The text of txtctu0 is written into the Int32 column so_ct_goc.
            dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;

            // The detail padding and the ph_in save happen before GridSearch.V_Xem shows the
            // preview.
            InsertRowCT(nd51);
            StartUpTrans.SetPhIn(DataContext as DataTable);
            GridSearch.V_Xem();
        }

        /// <summary>
        /// Adds the line.
        /// </summary>
        private void InsertSubRow()
        {
            // Renumbers stt over the visible detail rows, then calls GridSearch.InsertSubRow with
            // StartUpTrans.Ma_ct and 1.
            int stt = 1;
            foreach (DataRowView rowView in dsSource.Tables[1].DefaultView)
            {
                rowView["stt"] = stt;
                stt++;
            }

            GridSearch.InsertSubRow(StartUpTrans.Ma_ct, 1);
        }

        /// <summary>
        /// Handles the KeyDown event of the Form control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs" /> instance containing the event data.</param>
        private void Form_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape closes the window with no printing and no SetPhIn.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// Handles the ReportPreviewMouseDoubleClick event of the GridSearch control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Double-clicking the report list previews it the same way as BtnXem, but skips the
            // null check on ActiveRecord.
            View();
        }

        /// <summary>
        /// Handles the Click event of the BtnThoat control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void BtnThoat_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closes without saving the print options through SetPhIn.
            Close();
        }
    }
}

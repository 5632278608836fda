/*
 * Edits one header-and-detail record in a WPF window: a header identified by ma_px and ma_sp, and
 * detail lines carrying ma_vt, ma_ytcp, tien_dd and tien_dd_nt. Form_Loaded copies
 * StartUp.DataSourceReport into dsTmp and filters both of its tables by the tag given to the
 * constructor, so grid edits change only that copy. On OK, checkValid must pass before
 * ConfirmGridView_OnOk writes anything. An edit first deletes the stored rows under the old key,
 * then the header and the non-blank detail lines are inserted for StartUp.nKy and StartUp.nYear.
 * F4, Ctrl+N and F8 add or remove detail rows through NewRowCt and dsTmp, while Form_Closing and
 * GrdCt_RecordDelete share isCloseForm to put off a close while the active line's first cell is
 * empty.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using SmDefine;
using SmErrorLib;
using LorlaNor;

namespace COSXLT.CODDNVL
{
    public partial class FrmCapNhat : Form
    {
        /// <summary>
        /// Caption for the empty-detail warning and the delete confirmation; the other messages
        /// pass an empty caption.
        /// </summary>
        private const string MessageCaption = "Contoso Ledger 11 .NET";

        /// <summary>
        /// Working copy of the report data: table 0 holds header fields and table 1 holds detail
        /// lines, both filtered by sTag.
        /// </summary>
        private DataSet dsTmp;
        private CodeValueBindingObject Voucher_Lan0;
        private CodeValueBindingObject Voucher_Ma_nt0;
        private CodeValueBindingObject Voucher_Ma_nt;
        public EditModeBindingObject FormInEditMode;

        /// <summary>
        /// Value that both tables are filtered on; NewRowCt also stamps it on every added detail
        /// row.
        /// </summary>
        private string sTag = string.Empty;
        /// <summary>
        /// Key of the record as opened. Saving an edit deletes the rows under this key, and
        /// checkValid compares against it to decide whether the key changed.
        /// </summary>
        private string sMapxOld = string.Empty;
        private string sMaspOld = string.Empty;
        /// <summary>
        /// Set by Form_Closing when it cancels a close; GrdCt_RecordDelete then closes the form
        /// instead of moving focus to OK.
        /// </summary>
        public bool isCloseForm = false;

        /// <summary>
        /// Sets up only the edit-mode resource, so sTag stays empty and the load filter becomes tag
        /// = ''.
        /// </summary>
        public FrmCapNhat()
        {
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
        }

        /// <summary>
        /// Receives the tag that selects the rows to show and the workshop and product codes of the
        /// record being opened.
        /// </summary>
        public FrmCapNhat(string tag, string mapx, string masp)
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;
            sTag = tag;
            sMapxOld = mapx;
            sMaspOld = masp;
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GrdCt.Lan = StartupBase.M_LAN;
            LanguageProvider.Language = StartupBase.M_LAN;

            // Copying keeps grid edits, added rows and removed rows out of
            // StartUp.DataSourceReport; only the database is written on save.
            dsTmp = StartUp.DataSourceReport.Copy();
            // Doubling quotes keeps the filter expression valid: a tag of O'K becomes tag =
            // 'O''K'. A null tag filters on the empty string.
            string tagFilter = string.Format("tag = '{0}'", (sTag ?? string.Empty).Replace("'", "''"));
            dsTmp.Tables[0].DefaultView.RowFilter = tagFilter;
            dsTmp.Tables[1].DefaultView.RowFilter = tagFilter;

            // Header controls bind to table 0 and the detail grid to table 1, both through the
            // filtered default views.
            gridLayout10.DataContext = dsTmp.Tables[0].DefaultView;
            gridLayout20.DataContext = dsTmp.Tables[1].DefaultView;
            GrdCt.DataSource = dsTmp.Tables[1].DefaultView;

            // These resources take their text from system options and the language flag, which is
            // true only when M_LAN is "V".
            Voucher_Ma_nt0 = (CodeValueBindingObject)FindResource("Voucher_Ma_nt0");
            Voucher_Ma_nt0.Text = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            Voucher_Ma_nt = (CodeValueBindingObject)FindResource("Voucher_Ma_nt");
            Voucher_Ma_nt.Text = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");

            // Runs at background priority so the lookups are initialised after loading, then fills
            // the name labels: ten_px or ten_vt for language "V", the second-language column
            // otherwise.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (txtMaPx != null)
                {
                    txtMaPx.SearchInit();
                    if (txtMaPx.RowResult != null)
                    {
                        if (StartupBase.M_LAN == "V")
                            lblTenPx.Text = txtMaPx.RowResult["ten_px"].ToString();
                        else
                            lblTenPx.Text = txtMaPx.RowResult["ten_px2"].ToString();
                    }
                }
                if (txtMaSp != null)
                {
                    txtMaSp.SearchInit();
                    if (txtMaSp.RowResult != null)
                    {
                        if (StartupBase.M_LAN == "V")
                            lblTenSp.Text = txtMaSp.RowResult["ten_vt"].ToString();
                        else
                            lblTenSp.Text = txtMaSp.RowResult["ten_vt2"].ToString();
                    }
                }
            }));

            // In View mode the OK/Cancel panel switches to button type 1, the code boxes become
            // read-only and the grid rejects edits; this is also deferred to background priority.
            if (StartUp.currentTask == ActionTask.View)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    GridOkCancel.ButtonType = 1;
                    txtMaPx.IsReadOnly = true;
                    txtMaSp.IsReadOnly = true;
                    GrdCt.FieldSettings.AllowEdit = false;
                }), DispatcherPriority.Background, new object[0]);
            }
            else
            {
                txtMaPx.IsFocus = true;
            }
        }

        /// <summary>
        /// Escape goes through the normal close, so Form_Closing may still cancel it.
        /// </summary>
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void Form_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// View mode closes without checks or writes. Any other mode saves only after checkValid
        /// succeeds.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currentTask == ActionTask.View)
            {
                Close();
                return;
            }
            if (!checkValid())
                return;

            // For an edit, detail rows are deleted before their header, both matched on the old
            // ma_px and ma_sp only, without thang or nam. The inserts below then rebuild the
            // record, which also covers a changed key.
            if (!StartUp.isNew)
            {
                SqlCommand deleteDetail = new SqlCommand();
                deleteDetail.CommandText = "Delete [cosxlt-cdvtsx] Where ma_px = @Mapx and ma_sp = @Masp";
                deleteDetail.Parameters.Add("@Mapx", SqlDbType.Char, 16).Value = sMapxOld;
                deleteDetail.Parameters.Add("@Masp", SqlDbType.Char, 16).Value = sMaspOld;
                StartupBase.SysObj.ExcuteNonQuery(deleteDetail);

                SqlCommand deleteHeader = new SqlCommand();
                deleteHeader.CommandText = "Delete [cosxlt-cdvtsxph] Where ma_px = @Mapx and ma_sp = @Masp";
                deleteHeader.Parameters.Add("@Mapx", SqlDbType.Char, 16).Value = sMapxOld;
                deleteHeader.Parameters.Add("@Masp", SqlDbType.Char, 16).Value = sMaspOld;
                StartupBase.SysObj.ExcuteNonQuery(deleteHeader);
            }

            // New values are trimmed before they are stored, matching the trimmed values
            // checkValid tested.
            string maPx = txtMaPx.Text.Trim();
            string maSp = txtMaSp.Text.Trim();

            // The header row is stamped with the current period (nKy) and year (nYear) held on
            // StartUp.
            SqlCommand insertHeader = new SqlCommand();
            insertHeader.CommandText = "insert into [cosxlt-cdvtsxph](thang,nam,ma_px, ma_sp) values(@thang,@nam,@mapx,@masp)";
            insertHeader.Parameters.Add("@thang", SqlDbType.Int).Value = StartUp.nKy;
            insertHeader.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.nYear;
            insertHeader.Parameters.Add("@mapx", SqlDbType.Char, 16).Value = maPx;
            insertHeader.Parameters.Add("@masp", SqlDbType.Char, 16).Value = maSp;
            StartupBase.SysObj.ExcuteNonQuery(insertHeader);

            // Only rows visible through the tag filter are saved; lines with a blank ma_vt are
            // skipped, such as the empty line F4 or Ctrl+N leaves behind.
            DataView detailView = dsTmp.Tables[1].DefaultView;
            for (int i = 0; i < detailView.Count; i++)
            {
                if (detailView[i]["ma_vt"].ToString().Trim() == "")
                    continue;
                SqlCommand insertDetail = new SqlCommand();
                // Only the material, cost factor and the two tien_dd amounts come from the grid;
                // the other numeric columns are written as 0.
                insertDetail.CommandText = "insert into [cosxlt-cdvtsx](thang,nam,ma_px,ma_sp,ma_vt,ma_ytcp,tien_dd,tien_dd_nt,sl_dd,sl,tien_ps,tien_ps_nt,tien,tien_nt) values(@thang,@nam,@mapx,@masp,@mavt,@mayt,@tiendd,@tienddnt,0,0,0,0,0,0)";
                insertDetail.Parameters.Add("@thang", SqlDbType.Int).Value = StartUp.nKy;
                insertDetail.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.nYear;
                insertDetail.Parameters.Add("@mapx", SqlDbType.Char, 16).Value = maPx;
                insertDetail.Parameters.Add("@masp", SqlDbType.Char, 16).Value = maSp;
                insertDetail.Parameters.Add("@mavt", SqlDbType.Char, 16).Value = detailView[i]["ma_vt"].ToString();
                insertDetail.Parameters.Add("@mayt", SqlDbType.Char, 16).Value = detailView[i]["ma_ytcp"].ToString();
                insertDetail.Parameters.Add("@tiendd", SqlDbType.Decimal).Value = ToDecimal(detailView[i]["tien_dd"]);
                insertDetail.Parameters.Add("@tienddnt", SqlDbType.Decimal).Value = ToDecimal(detailView[i]["tien_dd_nt"]);
                StartupBase.SysObj.ExcuteNonQuery(insertDetail);
            }

            // After the writes, StartUp.CallGridVouchers is called with the year, period and
            // StartUp.sMapx, and then the form closes.
            StartUp.CallGridVouchers(false, StartUp.nYear, StartUp.nKy, StartUp.sMapx);
            Close();
        }

        /// <summary>
        /// Null, DBNull and blank text all give "" from Convert.ToString, so an empty cell is
        /// stored as 0; other text goes to decimal.Parse.
        /// </summary>
        private static decimal ToDecimal(object value)
        {
            string text = Convert.ToString(value).Trim();
            return text == "" ? 0 : decimal.Parse(text);
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure, showing its message and moving
        /// focus to the field at fault.
        /// </summary>
        public bool checkValid()
        {
            // When a lookup text box has focus, its parent control's lost-focus check runs first,
            // so a code still being typed is validated before the form checks run.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                TextBoxAutoComplete focused = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (focused.ParentControl != null && !focused.ParentControl.CheckLostFocus())
                {
                    return false;
                }
            }

            if (string.IsNullOrEmpty(txtMaPx.Text.Trim()))
            {
                ExMessageBox.Show(2805, StartupBase.SysObj, "Chưa vào mã phân xưởng!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaPx.IsFocus = true;
                return false;
            }
            if (string.IsNullOrEmpty(txtMaSp.Text.Trim()))
            {
                ExMessageBox.Show(2810, StartupBase.SysObj, "Chưa vào mã sản phẩm!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaSp.IsFocus = true;
                return false;
            }

            // The duplicate-key check applies to new records and to edits that change the key.
            if (StartUp.isNew
                || !string.Equals(txtMaPx.Text.Trim(), sMapxOld.Trim(), StringComparison.OrdinalIgnoreCase)
                || !string.Equals(txtMaSp.Text.Trim(), sMaspOld.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                // The key counts as changed only after trimming and ignoring case, so editing PX01
                // to px01 skips this query. Any header row with the same two codes, in any period,
                // blocks the save.
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Select ma_px,ma_sp from [cosxlt-cdvtsxph] where ma_px = @mapx and ma_sp = @masp";
                cmd.Parameters.Add("@mapx", SqlDbType.Char, 16).Value = txtMaPx.Text.Trim();
                cmd.Parameters.Add("@masp", SqlDbType.Char, 16).Value = txtMaSp.Text.Trim();
                DataTable existing = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                if (existing.Rows.Count > 0)
                {
                    ExMessageBox.Show(2815, StartupBase.SysObj, "Mã phân xưởng, mã sản phẩm đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMaPx.IsFocus = true;
                    return false;
                }
            }

            // Works on a copy so the extra filter and sort leave the grid's view untouched. The
            // filter keeps the tag condition and drops lines whose ma_vt is null or blank.
            DataTable details = dsTmp.Tables[1].Copy();
            details.DefaultView.RowFilter = "(" + dsTmp.Tables[1].DefaultView.RowFilter + ") AND TRIM(ISNULL(ma_vt, '')) <> ''";
            details.DefaultView.Sort = "ma_vt, ma_ytcp";
            if (details.DefaultView.Count > 0)
            {
                // After sorting by material and cost factor, repeated pairs sit next to
                // each other. Each line is compared with the next one. The bound Count - 1 keeps i
                // + 1 in range, and a single line always passes.
                for (int i = 0; i < details.DefaultView.Count - 1; i++)
                {
                    string maVt = details.DefaultView[i]["ma_vt"].ToString().Trim();
                    string maVtNext = details.DefaultView[i + 1]["ma_vt"].ToString().Trim();
                    string maYt = details.DefaultView[i]["ma_ytcp"].ToString().Trim();
                    string maYtNext = details.DefaultView[i + 1]["ma_ytcp"].ToString().Trim();
                    if (maVt.Equals(maVtNext) && maYt.Equals(maYtNext))
                    {
                        ExMessageBox.Show(2820, StartupBase.SysObj, "Vào trùng mã vật tư và yếu tố chi phí!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    }
                }
            }
            else
            {
                // No material lines remain after the filter, so the grid receives focus at its
                // first cell.
                ExMessageBox.Show(2825, StartupBase.SysObj, "Chưa nhập vật tư!", MessageCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                GrdCt.ExecuteCommand(DataPresenterCommands.CellFirstOverall);
                GrdCt.Focus();
                return false;
            }
            return true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// After a ma_vt cell is edited, the name, second name and unit of the material chosen in
        /// the lookup are copied into the same record. Nothing is copied when the lookup has no
        /// selected row.
        /// </summary>
        private void GrdCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            if (GrdCt.ActiveCell == null)
                return;

            if (e.Cell.Field.Name == "ma_vt")
            {
                if (e.Editor.Value == null)
                    return;

                // The cell editor hosts an auto-complete box, and its RowResult holds the row
                // picked for the typed code.
                AutoCompleteTextBox txt = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                if (txt.RowResult != null)
                {
                    e.Cell.Record.Cells["ten_vt"].Value = txt.RowResult["ten_vt"];
                    e.Cell.Record.Cells["ten_vt2"].Value = txt.RowResult["ten_vt2"];
                    e.Cell.Record.Cells["dvt"].Value = txt.RowResult["dvt"];
                }
            }
        }

        /// <summary>
        /// Adds a blank detail row and reports success; F8 calls it directly with null arguments.
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            NewRowCt();
            return true;
        }

        /// <summary>
        /// When a close was cancelled by Form_Closing, the deletion finishes it; otherwise focus
        /// goes to the OK button.
        /// </summary>
        private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            if (isCloseForm)
            {
                Close();
            }
            else
            {
                GridOkCancel.pnlButton.btnOk.Focus();
            }
        }

        /// <summary>
        /// F4 appends a line and F8 deletes the active line after confirmation.
        /// </summary>
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            DataRecord record;
            switch (e.Key)
            {
                // A new line is added only when the active line already has a material code, so
                // blank lines cannot pile up.
                case Key.F4:
                    record = GrdCt.ActiveRecord as DataRecord;
                    if (record == null || record.Cells["ma_vt"].Value == null || record.Cells["ma_vt"].Value.ToString() == "")
                        return;
                    NewRowCt();
                    // NewRowCt stamps the row with sTag, so it passes the view filter and, with no
                    // sort on that view, shows up as the last record.
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"];
                    break;

                // The confirmation defaults to No, so pressing Enter on the prompt keeps the line.
                case Key.F8:
                    if (ExMessageBox.Show(2830, StartupBase.SysObj, "Có chắc chắn xóa không?", MessageCaption, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        break;

                    record = GrdCt.ActiveRecord as DataRecord;
                    if (record != null)
                    {
                        // Deleting the only line first adds a blank one, so the grid still has a
                        // line to edit afterwards.
                        if (record.Index == 0 && GrdCt.Records.Count == 1)
                            GrdCt_AddNewRecord(null, null);

                        int fieldIndex = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;
                        // Pending cell edits are discarded before the row is removed, so no edit
                        // is written back to a row that is gone.
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (fieldIndex >= 0)
                        {
                            // The grid is bound to the filtered DefaultView, so the record's data
                            // item is the row to remove, whatever the view's order.
                            dsTmp.Tables[1].Rows.Remove((record.DataItem as DataRowView).Row);
                            // Rows.Remove takes the row out of the table, and AcceptChanges then
                            // marks every remaining row unchanged. The last record becomes active,
                            // if any remain.
                            dsTmp.Tables[1].AcceptChanges();
                            if (GrdCt.Records.Count > 0)
                            {
                                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Ctrl+N mirrors F4, but on key down: it appends a line only after one with a material
        /// code and puts the cursor in its ma_vt cell.
        /// </summary>
        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                DataRecord record = GrdCt.ActiveRecord as DataRecord;
                if (record == null || record.Cells["ma_vt"].Value == null || record.Cells["ma_vt"].Value.ToString() == "")
                    return;
                NewRowCt();
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                GrdCt.ActiveCell = (GrdCt.Records[GrdCt.Records.Count - 1] as DataRecord).Cells["ma_vt"];
            }
        }

        /// <summary>
        /// Refreshes the workshop name from the lookup's selected row as focus leaves; without a
        /// selected row the label keeps its old text.
        /// </summary>
        private void txtMaPx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaPx != null)
            {
                if (txtMaPx.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
                        lblTenPx.Text = txtMaPx.RowResult["ten_px"].ToString();
                    else
                        lblTenPx.Text = txtMaPx.RowResult["ten_px2"].ToString();
                }
            }
            else
            {
                lblTenPx.Text = "";
            }
        }

        /// <summary>
        /// Same as for the workshop, but the product name comes from the ten_vt or ten_vt2 column
        /// of the lookup row.
        /// </summary>
        private void txtMaSp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaSp != null)
            {
                if (txtMaSp.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
                        lblTenSp.Text = txtMaSp.RowResult["ten_vt"].ToString();
                    else
                        lblTenSp.Text = txtMaSp.RowResult["ten_vt2"].ToString();
                }
            }
            else
            {
                lblTenSp.Text = "";
            }
        }

        /// <summary>
        /// Appends to the full table, not the view. Exceptions go to ErrorLog instead of
        /// propagating, so a failed add leaves the grid unchanged.
        /// </summary>
        private void NewRowCt()
        {
            try
            {
                DataRow row = dsTmp.Tables[1].NewRow();
                // The tag keeps the row inside both the grid's filter and the save loop. The zero
                // amounts give ToDecimal a number even if the line is never edited.
                row["tag"] = sTag;
                row["tien_dd_nt"] = 0;
                row["tien_dd"] = 0;
                dsTmp.Tables[1].Rows.Add(row);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// A close is cancelled while the active line's first cell is active and empty. Focus then
        /// moves to Cancel, and isCloseForm lets GrdCt_RecordDelete finish the close later.
        /// </summary>
        private void Form_Closing(object sender, CancelEventArgs e)
        {
            if (GrdCt.ActiveCell != null
                && GrdCt.ActiveCell.Record.Cells[0].IsActive
                && (GrdCt.ActiveCell.Record.Cells[0].Value == DBNull.Value
                    || string.IsNullOrEmpty(GrdCt.ActiveCell.Record.Cells[0].Value.ToString())))
            {
                GridOkCancel.pnlButton.btnCancel.Focus();
                e.Cancel = true;
                isCloseForm = true;
            }
            else
            {
                e.Cancel = false;
            }
        }

        /// <summary>
        /// Each time the OK/Cancel panel gets focus, another handler is attached to its button
        /// panel.
        /// </summary>
        private void GridOkCancel_GotFocus(object sender, RoutedEventArgs e)
        {
            GridOkCancel.pnlButton.GotFocus += new RoutedEventHandler(pnlButton_GotFocus);
        }

        private void pnlButton_GotFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}

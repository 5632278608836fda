/*
 * Lets the user add or edit the rows of table hspbtstk for one so_the_ts in the current year and
 * period (StartUp.g_nam, StartUp.g_ky), each row pairing an account tk with a coefficient he_so.
 * On load, the form works on a private DataSet built from StartUp.DataSourceReport, with table 0
 * as the header and table 1 as the detail rows bound to GrdCt. The grid's key handlers and
 * NewRowCt add or remove detail rows in that DataSet. On OK, checkValid must pass; the database
 * rows are then replaced and the caller's list is refreshed. Form_Closing and GrdCt_RecordDelete
 * share the isCloseForm flag so that a close can be put off until an empty grid row is dealt with.
 */
namespace FAHSPBTK
{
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
    using ControlLib = JalroTra.ControlLib;
    using SmVoucherLib;

    public partial class FrmCapNhat : Form
    {
        /// <summary>
        /// Working copy of the report data; the grid edits this DataSet, and nothing reaches the
        /// database until OK.
        /// </summary>
        private DataSet dsTmp;
        private CodeValueBindingObject Voucher_Lan0;
        /// <summary>
        /// The so_the_ts passed in when editing. It selects the rows to show, and it names the rows
        /// to delete on save.
        /// </summary>
        private string g_so_the_ts = string.Empty;
        /// <summary>
        /// Set by Form_Closing when a close was cancelled over an empty row, so that the next
        /// record deletion closes the form instead.
        /// </summary>
        public bool isCloseForm = false;

        public FrmCapNhat()
        {
            InitializeComponent();
        }

        public FrmCapNhat(string so_the_ts)
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;
            g_so_the_ts = so_the_ts;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            Voucher_Lan0 = (CodeValueBindingObject)frmMain.FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = StartUpTrans.M_LAN.Equals("V");
            txtso_the_ts.IsFocus = true;
            // Limits the so_the_ts lookup to the current unit; doubling single quotes keeps a unit
            // code containing a quote a valid literal in the filter.
            txtso_the_ts.Filter = " ma_dvcs = '" + ("" + StartupBase.SysObj.M_ma_dvcs).Replace("'", "''") + "'";
            GrdCt.Lan = StartUpTrans.M_LAN;
            LanguageProvider.Language = StartUpTrans.M_LAN;

            if (StartUp.isNew)
            {
                txtso_the_ts.IsReadOnly = false;
                // Clone copies only the schema, so a new entry starts with empty header and detail
                // tables.
                dsTmp = StartUp.DataSourceReport.Clone();
                gridLayout10.DataContext = dsTmp.Tables[0].DefaultView;
                gridLayout20.DataContext = dsTmp.Tables[1].DefaultView;
                GrdCt.DataSource = dsTmp.Tables[1].DefaultView;
            }
            else
            {
                txtso_the_ts.IsReadOnly = false;
                // Copy takes schema and data, so edits here leave StartUp.DataSourceReport
                // untouched.
                dsTmp = StartUp.DataSourceReport.Copy();
                dsTmp.Tables[0].DefaultView.RowFilter = string.Format("so_the_ts = '{0}'", g_so_the_ts);
                // Requires at least one header row matching g_so_the_ts, since row 0 of the
                // filtered header view supplies the detail filter value.
                dsTmp.Tables[1].DefaultView.RowFilter = string.Format("so_the_ts = '{0}'", dsTmp.Tables[0].DefaultView[0]["so_the_ts"].ToString().Trim());
                gridLayout10.DataContext = dsTmp.Tables[0].DefaultView;
                gridLayout20.DataContext = dsTmp.Tables[1].DefaultView;
                GrdCt.DataSource = dsTmp.Tables[1].DefaultView;
            }
        }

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

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!checkValid())
                return;

            // When editing, all existing rows stored under the original number are removed first,
            // and the rows inserted below then replace them. If the user changed the number, the
            // set moves to the new number.
            if (!StartUp.isNew)
            {
                SqlCommand deleteCmd = new SqlCommand();
                deleteCmd.CommandText = "Delete hspbtstk Where nam = @nam and ky = @ky and so_the_ts = @so_the_ts ";
                deleteCmd.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.g_nam;
                deleteCmd.Parameters.Add("@ky", SqlDbType.Int).Value = StartUp.g_ky;
                deleteCmd.Parameters.Add("@so_the_ts", SqlDbType.Char, 8).Value = g_so_the_ts.Trim();
                StartupBase.SysObj.ExcuteNonQuery(deleteCmd);
            }

            // One insert per visible detail row. In edit mode the view is filtered to this card,
            // so rows belonging to other cards in the copied table are not written.
            for (int i = 0; i < dsTmp.Tables[1].DefaultView.Count; i++)
            {
                SqlCommand insertCmd = new SqlCommand();
                insertCmd.CommandText = "Insert Into hspbtstk(nam, ky, so_the_ts, tk, he_so) values (@nam, @ky, @so_the_ts, @tk, @he_so)";
                insertCmd.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.g_nam;
                insertCmd.Parameters.Add("@ky", SqlDbType.Int).Value = StartUp.g_ky;
                insertCmd.Parameters.Add("@so_the_ts", SqlDbType.Char, 8).Value = txtso_the_ts.Text.Trim().ToString();
                insertCmd.Parameters.Add("@tk", SqlDbType.Char, 16).Value = dsTmp.Tables[1].DefaultView[i]["tk"].ToString();
                // he_so goes through string and decimal.Parse, so the cell must hold a parseable
                // number.
                insertCmd.Parameters.Add("@he_so", SqlDbType.Decimal).Value = decimal.Parse(dsTmp.Tables[1].DefaultView[i]["he_so"].ToString());
                StartupBase.SysObj.ExcuteNonQuery(insertCmd);
            }

            // Refreshes the caller with the same year, period and copy arguments before closing.
            StartUp.CallGridVouchers(false, StartUp.g_nam, StartUp.g_ky, StartUp.g_isCopy, StartUp.g_namCopy, StartUp.g_kyCopy);
            Close();
        }

        /// <summary>
        /// Returns false after showing a message and moving focus at the first rule broken.
        /// Otherwise returns true, and only then does ConfirmGridView_OnOk write anything.
        /// </summary>
        public bool checkValid()
        {
            // If focus is in an autocomplete box whose parent rejects its current value,
            // validation stops without a message of its own.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                TextBoxAutoComplete focused = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (focused.ParentControl != null && !focused.ParentControl.CheckLostFocus())
                {
                    return false;
                }
            }

            if (string.IsNullOrEmpty(txtso_the_ts.Text.Trim().ToString()))
            {
                ExMessageBox.Show(595, StartupBase.SysObj, "Chưa vào số thẻ tài sản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_the_ts.IsFocus = true;
                return false;
            }

            // The existence check runs only for a new entry or a changed number. An unchanged
            // number already has its own rows in hspbtstk and would otherwise always count as
            // taken.
            if (StartUp.isNew || !txtso_the_ts.Text.Trim().Equals(g_so_the_ts.Trim()))
            {
                SqlCommand selectCmd = new SqlCommand();
                selectCmd.CommandText = "Select so_the_ts From hspbtstk Where nam = @nam and ky = @ky and so_the_ts = @so_the_ts";
                selectCmd.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.g_nam;
                selectCmd.Parameters.Add("@ky", SqlDbType.Int).Value = StartUp.g_ky;
                selectCmd.Parameters.Add("@so_the_ts", SqlDbType.Char, 8).Value = txtso_the_ts.Text.Trim().ToString();
                DataTable existing = StartupBase.SysObj.ExcuteReader(selectCmd).Tables[0];
                if (existing.Rows.Count > 0)
                {
                    ExMessageBox.Show(600, StartupBase.SysObj, "Mã tài sản đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }

            // Works on a copy with the same filter, so sorting by tk here does not reorder the
            // grid.
            DataTable details = dsTmp.Tables[1].Copy();
            details.DefaultView.RowFilter = dsTmp.Tables[1].DefaultView.RowFilter;
            details.DefaultView.Sort = "tk ASC";

            if (details.DefaultView.Count > 0)
            {
                for (int i = 0; i < details.DefaultView.Count; i++)
                {
                    // For each visible row, counts rows in the filtered table with the same tk.
                    // For example, tk values 111, 112, 111 give a count of 2 for the first row and
                    // fail.
                    if (details.DefaultView.ToTable().Select(" tk = '" + details.DefaultView[i]["tk"].ToString() + "'").Length > 1)
                    {
                        ExMessageBox.Show(605, StartupBase.SysObj, "Vào trùng tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    }
                }

                // The he_so values are summed, and a total of zero is rejected. Rows of 0 and 0
                // fail, and so would 0.5 and -0.5.
                decimal total = 0;
                for (int i = 0; i < details.DefaultView.Count; i++)
                {
                    total += decimal.Parse(details.DefaultView[i]["he_so"].ToString());
                }

                if (total == 0)
                {
                    ExMessageBox.Show(610, StartupBase.SysObj, "Chưa nhập hệ số!", "Demo Ledger .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Puts the cursor on the he_so cell of the first record so the user can enter
                    // a coefficient.
                    GrdCt.ActiveCell = (GrdCt.Records[0] as DataRecord).Cells["he_so"];
                    GrdCt.Focus();
                    return false;
                }
            }
            else
            {
                ExMessageBox.Show(615, StartupBase.SysObj, "Chưa nhập tài khoản!", "Demo Ledger .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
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

        private void GrdCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            if (GrdCt.ActiveCell == null)
                return;

            // After an account is picked in tk, the lookup's result row fills both name columns of
            // the same record. A cleared value or no match leaves them unchanged.
            if (e.Cell.Field.Name == "tk")
            {
                if (e.Editor.Value == null)
                    return;

                AutoCompleteTextBox txt = ControlLib.ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                if (txt.RowResult != null)
                {
                    e.Cell.Record.Cells["ten_tk"].Value = txt.RowResult["ten_tk"];
                    e.Cell.Record.Cells["ten_tk2"].Value = txt.RowResult["ten_tk2"];
                }
            }
        }

        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            NewRowCt();
            return true;
        }

        private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            if (isCloseForm)
            {
                Close();
            }
            else
            {
                // Queued at Background priority so the focus change runs after the grid finishes
                // handling the deletion.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    GridOkCancel.pnlButton.btnOk.Focus();
                }));
            }
        }

        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            DataRecord record;
            switch (e.Key)
            {
                // F4 adds a row only when the active row already has a tk, then places the cursor
                // on the new last row's tk cell.
                case Key.F4:
                    record = GrdCt.ActiveRecord as DataRecord;
                    if (record == null || record.Cells["tk"].Value == null || record.Cells["tk"].Value.ToString() == "")
                        return;
                    NewRowCt();
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["tk"];
                    break;

                case Key.F8:
                    if (ExMessageBox.Show(620, StartupBase.SysObj, "Có chắc chắn xóa không?", "Demo Ledger .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        break;

                    record = GrdCt.ActiveRecord as DataRecord;
                    if (record != null)
                    {
                        // Deleting the only record first adds a blank row, so the grid still has a
                        // record to edit afterwards.
                        if (record.Index == 0 && GrdCt.Records.Count == 1)
                        {
                            GrdCt_AddNewRecord(null, null);
                        }

                        // With no active cell the index defaults to 0, so the removal below still
                        // runs.
                        int fieldIndex = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;
                        // Pending edits are discarded before the row is removed from the table
                        // under the grid.
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (fieldIndex >= 0)
                        {
                            // The row is taken from the record's own data item, whatever the view's
                            // order.
                            dsTmp.Tables[1].Rows.Remove((record.DataItem as DataRowView).Row);
                            // Commits the table's pending row changes after the removal.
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

        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+N does the same as F4: it adds a row only after the current row has an account.
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                DataRecord record = GrdCt.ActiveRecord as DataRecord;
                if (record == null || record.Cells["tk"].Value == null || record.Cells["tk"].Value.ToString() == "")
                    return;
                NewRowCt();
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                GrdCt.ActiveCell = (GrdCt.Records[GrdCt.Records.Count - 1] as DataRecord).Cells["tk"];
            }
        }

        private void txtso_the_ts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtso_the_ts != null)
            {
                // Shows the asset name from the lookup result, ten_ts for language V and ten_ts2
                // otherwise. The label is cleared when nothing matched.
                lblso_the_tsDes.Text = txtso_the_ts.RowResult == null
                    ? ""
                    : StartUpTrans.M_LAN.Equals("V")
                        ? txtso_the_ts.RowResult["ten_ts"].ToString()
                        : txtso_the_ts.RowResult["ten_ts2"].ToString();
            }
        }

        /// <summary>
        /// New detail rows start with he_so 0 and carry g_so_the_ts, which is empty for a new
        /// entry. Any failure is logged and not rethrown, so callers carry on.
        /// </summary>
        private void NewRowCt()
        {
            try
            {
                DataRow row = dsTmp.Tables[1].NewRow();
                row["so_the_ts"] = g_so_the_ts;
                row["he_so"] = 0;
                dsTmp.Tables[1].Rows.Add(row);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void Form_Closing(object sender, CancelEventArgs e)
        {
            // Closing is put off when the cursor sits on the first cell of a record that is still
            // empty. Focus moves to Cancel and isCloseForm is set, so a following record deletion
            // closes the form through GrdCt_RecordDelete.
            if (GrdCt.ActiveCell != null
                && GrdCt.ActiveCell.Record.Cells[0].IsActive
                && (GrdCt.ActiveCell.Record.Cells[0].Value == DBNull.Value || string.IsNullOrEmpty(GrdCt.ActiveCell.Record.Cells[0].Value.ToString())))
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

        private void GridOkCancel_GotFocus(object sender, RoutedEventArgs e)
        {
            GridOkCancel.pnlButton.GotFocus += new RoutedEventHandler(pnlButton_GotFocus);
        }

        private void pnlButton_GotFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}

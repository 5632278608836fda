/*
 * Edits the project allocation coefficients of one asset card for the period held in StartUp.g_nam
 * and StartUp.g_ky. The header table and the detail table of a working DataSet feed the form's
 * layouts and the GrdCt grid. On OK, the entry is validated; in edit mode the old rows for the
 * original asset number are deleted; then every visible detail row is inserted under the asset
 * number typed in the box. The main list is then refreshed and the form closes. The grid keys F4,
 * F8 and Ctrl+N add or remove detail rows in the same working table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using JalroTra;
using JalroTra.ControlLib;
using LorlaNor;
using SmErrorLib;

namespace FAHSPB
{
    /// <summary>
    /// Lam viec voi FrmCapNhat.xaml
    /// </summary>
    public partial class FrmCapNhat : JalroTra.Form
    {
        /// <summary>
        /// Asset number given to the constructor; in edit mode it is the original key that is
        /// compared, deleted and used to filter the rows, and new grid rows are seeded with it.
        /// </summary>
        string g_so_the_ts = string.Empty;
        /// <summary>
        /// Working DataSet: table 0 holds asset headers, and table 1 holds allocation lines bound
        /// to the grid; edits stay here until OK writes them out.
        /// </summary>
        DataSet dsTmp;
        CodeValueBindingObject Voucher_Lan0;
        /// <summary>
        /// Set to true when closing is blocked or the button panel gets focus; nothing shown here
        /// reads it.
        /// </summary>
        public bool isCloseForm = false;

        public FrmCapNhat()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Sets the form's system object before loading, so that the lookups and message boxes can
        /// use StartupBase.SysObj.
        /// </summary>
        public FrmCapNhat(string so_the_ts)
        {
            this.InitializeComponent();
            SysFunc.LoadIcon(this);
            this.BindingSysObj = StartupBase.SysObj; 
            g_so_the_ts = so_the_ts;
        }
        #region frmPHTT_LoadedKeyEvent

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtso_the_ts.IsFocus = true;
            // Limits the asset lookup to the current unit; single quotes are doubled so that a
            // unit code such as O'K stays one string literal.
            txtso_the_ts.Filter = " ma_dvcs = '" + ("" + StartupBase.SysObj.M_ma_dvcs).Replace("'", "''") + "'";
            GrdCt.Lan = SmVoucherLib.StartUpTrans.M_LAN;

            this.LanguageProvider.Language = SmVoucherLib.StartUpTrans.M_LAN;
            Voucher_Lan0 = (CodeValueBindingObject)frmCapNhat.FindResource("Voucher_Lan0");
            // True only when the language is "V", so that bindings can switch between the ten_*
            // and ten_*2 columns.
            Voucher_Lan0.Value = SmVoucherLib.StartUpTrans.M_LAN.Equals("V");

            if (StartUp.isNew)
            {
                txtso_the_ts.IsReadOnly = false;
                // Clone copies only the schema, so a new entry starts with empty header and detail
                // tables.
                dsTmp = StartUp.DataSourceReport.Clone();
                gridLayout10.DataContext = dsTmp.Tables[0].DefaultView;
                gridLayout20.DataContext = dsTmp.Tables[1].DefaultView;
                GrdCt.DataSource = (IEnumerable)dsTmp.Tables[1].DefaultView;
            }
            else
            {
                txtso_the_ts.IsReadOnly = false;
                // Copy brings the data along, and the row filters below narrow both views to the
                // chosen asset.
                dsTmp = StartUp.DataSourceReport.Copy();
                dsTmp.Tables[0].DefaultView.RowFilter = string.Format("so_the_ts = '{0}'", (g_so_the_ts ?? "").Replace("'", "''")); 
                // The detail filter takes the asset number from the first filtered header row, not
                // from the constructor argument.
                dsTmp.Tables[1].DefaultView.RowFilter = string.Format("so_the_ts = '{0}'", dsTmp.Tables[0].DefaultView[0]["so_the_ts"].ToString().Trim().Replace("'", "''"));
                gridLayout10.DataContext = dsTmp.Tables[0].DefaultView;
                gridLayout20.DataContext = dsTmp.Tables[1].DefaultView;
                GrdCt.DataSource = (IEnumerable)dsTmp.Tables[1].DefaultView;
            }
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }

        private void Form_Closed(object sender, EventArgs e)
        {
           
        }
        #endregion

        #region GridOkCancel
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.isNew)
            {
                if (checkValidAddNew())
                {
                    StartUp.so_the_ts_new = txtso_the_ts.Text.Trim().ToString();
                    AddNew();
                }
            }
            else
            {
                // If the asset number is unchanged, only the lines are checked; if it was changed,
                // the new number must also pass the not-yet-used check done for new entries.
                if (txtso_the_ts.Text.Trim().Equals(g_so_the_ts.Trim()) ? checkValidEdit() : checkValidAddNew())
                {
                    SqlCommand cmd = new SqlCommand();
                    // All existing lines of the original asset for this year and period are
                    // removed first, so that AddNew can insert the full edited set, even under a
                    // renamed asset number.
                    cmd.CommandText = "Delete hspbts Where nam = @nam and ky = @ky and so_the_ts = @so_the_ts ";
                    cmd.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.g_nam;
                    cmd.Parameters.Add("@ky", SqlDbType.Int).Value = StartUp.g_ky;
                    cmd.Parameters.Add("@so_the_ts", SqlDbType.Char, 8).Value = g_so_the_ts.Trim();
                    StartupBase.SysObj.ExcuteNonQuery(cmd);
                    StartUp.so_the_ts_new = txtso_the_ts.Text.Trim().ToString();
                    AddNew();
                }
            }
        }

        /// <summary>
        /// Inserts one hspbts row per detail row visible in the view, then refreshes the calling
        /// list with the stored period and copy settings and closes the form.
        /// </summary>
        private void AddNew()
        {
            for (int i = 0; i < dsTmp.Tables[1].DefaultView.Count; i++)
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Insert Into hspbts(nam, ky, so_the_ts, ma_vv, he_so) values (@nam, @ky, @so_the_ts, @ma_vv, @he_so)";
                cmd.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.g_nam;
                cmd.Parameters.Add("@ky", SqlDbType.Int).Value = StartUp.g_ky;
                // Every line is written under the typed asset number, whatever its own so_the_ts
                // column holds.
                cmd.Parameters.Add("@so_the_ts", SqlDbType.Char, 8).Value = txtso_the_ts.Text.Trim().ToString();
                cmd.Parameters.Add("@ma_vv", SqlDbType.Char, 16).Value = dsTmp.Tables[1].DefaultView[i]["ma_vv"].ToString();
                // A DBNull coefficient becomes an empty string, which fails to parse and is saved
                // as zero, matching how validation treats it. NewRowCt also seeds 0.
                decimal he_so = 0;
                decimal.TryParse(dsTmp.Tables[1].DefaultView[i]["he_so"].ToString(), out he_so);
                cmd.Parameters.Add("@he_so", SqlDbType.Decimal).Value = he_so;
                StartupBase.SysObj.ExcuteNonQuery(cmd);
            }

            StartUp.CallGridVouchers(false, StartUp.g_nam, StartUp.g_ky, StartUp.g_isCopy, StartUp.g_namCopy, StartUp.g_kyCopy);
            this.Close();
        }

        /// <summary>
        /// Checks the detail lines for an existing asset: the list is not empty, at least one
        /// coefficient is nonzero, and no project code is repeated.
        /// </summary>
        private bool checkValidEdit()
        {
            // The checks sort a copy with the same filter, so the grid's own row order is left
            // alone.
            DataTable tbProd = dsTmp.Tables[1].Copy();
            tbProd.DefaultView.RowFilter = dsTmp.Tables[1].DefaultView.RowFilter;
            tbProd.DefaultView.Sort = "ma_vv ASC";

            if (tbProd.DefaultView.Count == 0)
            {
                ExMessageBox.Show(520, StartupBase.SysObj, "Chưa nhập dự mã án!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                GrdCt.Focus();
                return false;
            }

            if (tbProd.DefaultView.Count > 0)
            {
                // Set when any line parses to a nonzero value; blank or unparseable coefficients
                // count as zero. For example, values 0, blank and 0.5 pass, while 0 and blank do
                // not.
                int check = 0;
                for (int i = 0; i < tbProd.DefaultView.Count; i++)
                {
                    double value = 0;
                    double.TryParse(tbProd.DefaultView[i]["he_so"].ToString(), out value);
                    if (value != 0)
                        check = 1;
                }

                if (check == 0)
                {
                    ExMessageBox.Show(525, StartupBase.SysObj, "Chưa vào hệ số phân bổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    GrdCt.Focus();
                    return false;
                }
            }

            if (tbProd.DefaultView.Count > 0)
            {
                // After sorting, duplicates are adjacent: codes B, A, B become A, B, B, and rows 1
                // and 2 match. Codes are trimmed before they are compared.
                for (int i = 0; i < tbProd.DefaultView.Count - 1; i++)
                    if (tbProd.DefaultView[i]["ma_vv"].ToString().Trim().Equals(tbProd.DefaultView[i + 1]["ma_vv"].ToString().Trim()))
                    {
                        ExMessageBox.Show(530, StartupBase.SysObj, "Vào trùng mã dự án!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        GrdCt.Focus();
                        return false;
                    }
            }

            return true;
        }

        /// <summary>
        /// Checks for a new or renamed asset: the number is not empty, it does not yet exist in
        /// hspbts for this year and period, and then the same checks on the lines as for an edit.
        /// </summary>
        private bool checkValidAddNew()
        {
            if (string.IsNullOrEmpty(txtso_the_ts.Text.Trim().ToString()))
            {
                ExMessageBox.Show(535, StartupBase.SysObj, "Chưa vào mã tài sản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_the_ts.IsFocus = true;
                return false;
            }

            // The lookup is limited to the current year and period, so the same asset number may
            // exist in other periods.
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "Select so_the_ts From hspbts Where nam = @nam and ky = @ky and so_the_ts = @so_the_ts";
            cmd.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.g_nam;
            cmd.Parameters.Add("@ky", SqlDbType.Int).Value = StartUp.g_ky;
            cmd.Parameters.Add("@so_the_ts", SqlDbType.Char, 8).Value = txtso_the_ts.Text.Trim().ToString();
            DataTable tbSoTS = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];

            if (tbSoTS.Rows.Count > 0)
            {
                ExMessageBox.Show(540, StartupBase.SysObj, "Mã tài sản đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_the_ts.IsFocus = true;
                return false;
            }

            DataTable tbProd = dsTmp.Tables[1].Copy();
            tbProd.DefaultView.RowFilter = dsTmp.Tables[1].DefaultView.RowFilter;
            tbProd.DefaultView.Sort = "ma_vv ASC";

            if (tbProd.DefaultView.Count == 0)
            {
                ExMessageBox.Show(545, StartupBase.SysObj, "Chưa nhập mã dự án!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                GrdCt.Focus();
                return false;
            }

            if (tbProd.DefaultView.Count > 0)
            {
                int check = 0;
                for (int i = 0; i < tbProd.DefaultView.Count; i++)
                {
                    double value = 0;
                    double.TryParse(tbProd.DefaultView[i]["he_so"].ToString(), out value);
                    if (value != 0)
                        check = 1;
                }

                if (check == 0)
                {
                    ExMessageBox.Show(550, StartupBase.SysObj, "Chưa vào hệ số phân bổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    GrdCt.Focus();
                    return false;
                }
            }

            if (tbProd.DefaultView.Count > 0)
            {
                // In this check the project codes are compared without trimming.
                for (int i = 0; i < tbProd.DefaultView.Count - 1; i++)
                    if (tbProd.DefaultView[i]["ma_vv"].ToString().Equals(tbProd.DefaultView[i + 1]["ma_vv"].ToString()))
                    {
                        ExMessageBox.Show(555, StartupBase.SysObj, "Vào trùng mã dự án!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        GrdCt.Focus();
                        return false;
                    }
            }

            return true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region GrdGHCT_Events
        /// <summary>
        /// When a project code edit ends, the project names from the autocomplete's chosen row are
        /// copied into the same grid record; nothing is copied if no row was chosen.
        /// </summary>
        private void GrdCt_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            if (GrdCt.ActiveCell == null)
                return;
            switch (e.Cell.Field.Name)
            {
                case "ma_vv":
                    if (e.Editor.Value == null)
                        return;
                    AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(e.Editor as
                        ControlHostEditor);
                    if (txt.RowResult != null)
                    {
                        e.Cell.Record.Cells["ten_vv"].Value = txt.RowResult["ten_vv"];
                        e.Cell.Record.Cells["ten_vv2"].Value = txt.RowResult["ten_vv2"];
                    }
                    break;
            }
        }

        private bool GrdCt_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            NewRowCt();
            return true;
        }

        private void GrdCt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            GridOkCancel.pnlButton.btnOk.Focus();
        }

        /// <summary>
        /// F4 appends a row and puts the cursor on its ma_vv cell. F8 deletes the active row after
        /// confirmation.
        /// </summary>
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            Infragistics.Windows.DataPresenter.DataRecord record;
            switch (e.Key)
            {
                case Key.F4:
                    record = GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                    // A new row is added only when the current row already has a project code, so
                    // F4 cannot stack blank rows.
                    if (record == null || record.Cells["ma_vv"].Value == null || record.Cells["ma_vv"].Value.ToString() == "")
                        return;
                    NewRowCt();
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    GrdCt.ActiveCell = (GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells["ma_vv"];
                    break;
                case Key.F8:
                    // The default answer is No, so pressing Enter at the prompt keeps the row.
                    if (ExMessageBox.Show(560, StartupBase.SysObj, "Có chắc chắn xóa không?", "Fast Book 11 .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        break;
                    }
                    record = GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                    if (record != null)
                    {
                        int cellIndex = 0;
                        if (record.Index == 0)
                        {
                            // When the only row is deleted, a blank row is added first, so the
                            // grid still has a row to edit afterwards.
                            if (GrdCt.Records.Count == 1) GrdCt_AddNewRecord(null, null);
                        }
                        cellIndex = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;
                        // Pending edits in the cell are discarded before the row is removed, so
                        // they are not committed to a row that is being dropped.
                        GrdCt.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (cellIndex >= 0)
                        {
                            // The row is taken from the record's own data item, whatever the view's
                            // order.
                            dsTmp.Tables[1].Rows.Remove((record.DataItem as DataRowView).Row);
                            // Commits the row states of the working table; AddNew reads rows
                            // through the view, not through their states.
                            dsTmp.Tables[1].AcceptChanges();
                            if (GrdCt.Records.Count > 0)
                            {
                                // Moves the cursor to the last remaining record.
                                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                            }
                        }
                    }
                    break;
            }
        }

        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            // The key state is read directly, so Ctrl+N works whichever of the two keys is pressed
            // first.
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                NewRowCt();
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
            }
        }
        #endregion

        private void txtso_the_ts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Shows the asset name for the current language, or clears it when no lookup row was
            // chosen.
            lblso_the_tsDes.Text = txtso_the_ts.RowResult == null ? "" : (SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? txtso_the_ts.RowResult["ten_ts"].ToString() : txtso_the_ts.RowResult["ten_ts2"].ToString());
        }
        
        /// <summary>
        /// Appends a detail row with coefficient 0; a failure is logged through ErrorLog and not
        /// rethrown.
        /// </summary>
        private void NewRowCt()
        {
            try
            {
                DataRow dr = dsTmp.Tables[1].NewRow();
                dr["so_the_ts"] = g_so_the_ts;
                dr["he_so"] = 0;
                dsTmp.Tables[1].Rows.Add(dr);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        #region Kiểm tra trước khi đóng form
        /// <summary>
        /// Closing is blocked while the cursor is on an empty first cell of a grid row; focus then
        /// moves to Cancel, so that a second close attempt can succeed.
        /// </summary>
        private void Form_Closing(object sender, CancelEventArgs e)
        {
            if (GrdCt.ActiveCell != null && GrdCt.ActiveCell.Record.Cells[0].IsActive && (GrdCt.ActiveCell.Record.Cells[0].Value == System.DBNull.Value || string.IsNullOrEmpty(GrdCt.ActiveCell.Record.Cells[0].Value.ToString())))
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
        #endregion

        private void GridOkCancel_GotFocus(object sender, RoutedEventArgs e)
        {
            // A handler is added each time the OK/Cancel area gets focus; when the button panel
            // itself gets focus, it sets isCloseForm.
            GridOkCancel.pnlButton.GotFocus += new RoutedEventHandler(pnlButton_GotFocus);
        }

        private void pnlButton_GotFocus(object sender, RoutedEventArgs e)
        {
            isCloseForm = true;
        }
    }
}

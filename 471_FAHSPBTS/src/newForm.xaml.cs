/*
 * Edits one asset's detail lines (table hspbts) for the key pair so_the_ts/ma_bpts. The form has
 * two lookup boxes, txtma_ts and txtma_bpts, and a detail grid GrdCt bound to _ctbpht. On load,
 * the header row comes from StartUp.GetRow, chosen by StartUp.currActionTask, and the detail rows
 * come from StartUp.Getbphtct. OK runs CheckValid, then saveCustomer, which deletes the stored
 * rows for the key and inserts each non-blank grid row. StartUp.LastEditTable is set to the header
 * table only after a save finishes; view, cancel and Escape clear it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using LordeVik;

namespace FAHSPBTS
{
    /// <summary>
    /// Interaction logic for newForm.xaml
    /// </summary>
    public partial class newForm
    {
        /// <summary>
        /// Detail rows shown through their DefaultView in GrdCt. Rows are added by NewRowCt and by
        /// the txtma_ts focus handler, and removed on F8.
        /// </summary>
        private DataTable _ctbpht;
        /// <summary>
        /// Resource object whose IsEditMode flag gates NewRowCt; it is set through EnableEditMode.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Resource flag set in newForm_Loaded to true when StartupBase.M_LAN is "V".
        /// </summary>
        private CodeValueBindingObject Voucher_Lan0;
        /// <summary>
        /// Header table bound to gridMain. newForm_Loaded reads Rows[0] after loading it, so that
        /// load must return at least one row.
        /// </summary>
        DataTable newDataTable = new DataTable();
        /// <summary>
        /// Snapshot of the header taken in Edit mode when a row exists. saveCustomer deletes by its
        /// key, so rows stored under the old key are removed even if the user changed the key. It
        /// stays null in Add, Copy and View, where the typed keys are used.
        /// </summary>
        private DataTable OldRow = null;
        public newForm()
        {
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            // IsCancel starts true for editing modes, so closing the window any way but a
            // successful OK reports a cancel. View uses an Ok-only confirm button.
            IsCancel = StartUp.currActionTask != ActionTask.View;
            if (StartUp.currActionTask == ActionTask.View)
                ConfirmGV.ButtonType = ConfirmButtonType.Ok;
            
        }

        private void LoadForm()
        {
            // Sets the title and narrows the two lookups from StartUp values. Single quotes are
            // doubled so each value stays inside its SQL string literal; for example ma_ts A'1
            // gives so_the_ts LIKE 'A''1%'. ma_bpts is matched without a wildcard, while ma_ts is
            // a prefix match.
            Title = (SysFunc.Cat_Dau(StartUp.titleWindow));
            if (!string.IsNullOrEmpty(StartUp.ma_bpts)) txtma_bpts.FilterAdd = "ma_bpts LIKE '" + StartUp.ma_bpts.Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(StartUp.ma_ts)) txtma_ts.FilterAdd = "so_the_ts LIKE '"+StartUp.ma_ts.Replace("'", "''")+"%'";
            // The ma_dvcs prefix filter is applied only when no ma_ts was given. It is joined with
            // AND when FilterAdd already holds text.
            if (!string.IsNullOrEmpty(StartUp.ma_dvcs) && string.IsNullOrEmpty(StartUp.ma_ts))
            {
                if (!string.IsNullOrEmpty(txtma_ts.FilterAdd))
                {
                    txtma_ts.FilterAdd += " AND ";
                }
                txtma_ts.FilterAdd += "ma_dvcs LIKE '" + StartUp.ma_dvcs.Replace("'", "''") + "%'";
            }
        }

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs in this order: set the filters, load the header by mode, bind it, then load the
            // detail keyed by the header's values.
            LoadForm();
            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");
            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    try
                    {
                        // Add appends one blank row after whatever GetRow returned. Rows[0] is
                        // read below, so the key values come from the first returned row, if any.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow dr = newDataTable.NewRow();
                        newDataTable.Rows.Add(dr);
                        txtma_ts.IsFocus = true;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.Edit:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        // Copy() keeps the pre-edit key for the delete in saveCustomer.
                        if (newDataTable.Rows.Count > 0) OldRow = newDataTable.Copy();
                        txtma_ts.IsFocus = true;

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.View:
                    try
                    {
                        // In view mode the caller gets no edited table. Focus is posted at
                        // background priority so it runs after the buttons are laid out.
                        StartUp.LastEditTable = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            ConfirmGV.ButtonType = ConfirmButtonType.Ok;
                            ConfirmGV.pnlButton.btnOk.Focus();
                        }));
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.Copy:
                    try
                    {
                        // Copy loads the same data but leaves OldRow null. Saving therefore works
                        // under the typed keys, and CheckValid runs the existence check.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        txtma_ts.IsFocus = true;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;

            }
            gridMain.DataContext = newDataTable;
            // Limits the ma_bpts lookup to codes that ctbpts lists for the loaded so_the_ts
            // prefix. txtma_ts_PreviewLostKeyboardFocus rebuilds the same filter from the typed
            // text.
            txtma_bpts.Filter = "ma_bpts IN (SELECT ma_bpts FROM ctbpts WHERE so_the_ts LIKE '" + newDataTable.Rows[0]["so_the_ts"]?.ToString().Replace("'", "''") + "%' )";
            _ctbpht = StartUp.Getbphtct(newDataTable.Rows[0]["ma_bpts"].ToString().Trim(), newDataTable.Rows[0]["so_the_ts"].ToString().Trim());
            GrdCt.DataSource = _ctbpht.DefaultView;
            // An Edit with no stored detail starts with one blank line. NewRowCt adds nothing
            // unless edit mode is on.
            if (_ctbpht.DefaultView.Count == 0 && StartUp.currActionTask == ActionTask.Edit)
                NewRowCt();
            // Deferred so the lookups initialise after binding. The focus handlers are called with
            // nulls to fill the name labels and, in Add mode, seed the first detail row.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
                txtma_ts.SearchInit();
                txtma_ts_PreviewLostKeyboardFocus(null, null);
                txtma_bpts.SearchInit();
                txtma_bpts_PreviewLostKeyboardFocus(null, null);
            }));

        }

        /// <summary>
        /// Replaces the stored detail: one delete by key, then one insert per kept grid record. A
        /// record is skipped when tk_cp, ma_bpht, ma_vv, so_lsx and ma_sp are all empty; ma_td4
        /// alone does not keep it. Nothing is written in view mode.
        /// </summary>
        private void saveCustomer()
        {
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View) return;

            // The user id is parsed from the first row of UserInfo and stamps every inserted row.
            int uId = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            // Clone copies only the schema. The table serves as a row factory with the right
            // columns for inserRowInDataBase.
            var gridData = ((DataView)GrdCt.DataSource).Table.Clone();
            SqlCommand sqlCm = new SqlCommand();
            sqlCm.CommandText = "Delete from hspbts where ma_bpts = @ma_bpts and so_the_ts = @so_the_ts";
            sqlCm.Parameters.Add("@ma_bpts", SqlDbType.VarChar).Value = OldRow == null ? txtma_bpts.Text.Trim() : OldRow.Rows[0]["ma_bpts"].ToString();
            sqlCm.Parameters.Add("@so_the_ts", SqlDbType.VarChar).Value = OldRow == null ? txtma_ts.Text.Trim() : OldRow.Rows[0]["so_the_ts"].ToString();
            Sql.ExcuteScalar(sqlCm);


            // Iterates the grid's records rather than _ctbpht, so rows are written as the grid
            // shows them.
            for (int i = 0; i < GrdCt.Records.Count; i++)
            {
                var dr = (DataRecord)GrdCt.Records[i];
                var tk_cp = dr.Cells["tk_cp"].Value.ToString();
                var ma_bpht = dr.Cells["ma_bpht"].Value.ToString();
                var ma_vv = dr.Cells["ma_vv"].Value.ToString();
                var ma_td4 = dr.Cells["ma_td4"].Value.ToString();
                var so_lsx = dr.Cells["so_lsx"].Value.ToString();
                var ma_sp = dr.Cells["ma_sp"].Value.ToString();
                if (string.IsNullOrEmpty(tk_cp) && string.IsNullOrEmpty(ma_bpht) && string.IsNullOrEmpty(ma_vv) && string.IsNullOrEmpty(so_lsx) && string.IsNullOrEmpty(ma_sp)) continue;
                var dRow = gridData.NewRow();
                dRow["ngay_hl1"] = dr.Cells["ngay_hl1"].Value;
                dRow["ngay_hl2"] = dr.Cells["ngay_hl2"].Value;
                // The key columns come from the lookup boxes' current text, not from the detail
                // row.
                dRow["ma_bpts"] = txtma_bpts.Text;
                dRow["so_the_ts"] = txtma_ts.Text;
                dRow["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs;
                dRow["tk_cp"] = tk_cp;
                dRow["ma_bpht"] = ma_bpht;
                dRow["ma_vv"] = ma_vv;
                dRow["ma_td4"] = ma_td4;
                dRow["so_lsx"] = so_lsx;
                dRow["ma_sp"] = ma_sp;
                dRow["he_so"] = dr.Cells["he_so"].Value;
                dRow["date"] = DateTime.Now;
                dRow["time"] = DateTime.Now.ToString("HH:mm:ss");
                dRow["user_id"] = uId;
                // When editing, every inserted row keeps the creation stamp (date0, time0,
                // user_id0) read from the first row of the grid's view, if that stamp is set.
                // Otherwise, and in Add or Copy, the creation stamp is the current time and user.
                if (StartUp.currActionTask == ActionTask.Edit && ((DataView)GrdCt.DataSource)[0]["date0"] != DBNull.Value)
                {
                    DateTime date0 = Convert.ToDateTime(((DataView)GrdCt.DataSource)[0]["date0"]);
                    string time0 = ((DataView)GrdCt.DataSource)[0]["time0"].ToString();
                    string user_id0 = ((DataView)GrdCt.DataSource)[0]["user_id0"].ToString();
                    dRow["date0"] = date0;
                    dRow["time0"] = time0;
                    dRow["user_id0"] = user_id0;
                }
                else
                {
                    dRow["date0"] = DateTime.Now;
                    dRow["time0"] = DateTime.Now.ToString("HH:mm:ss");
                    dRow["user_id0"] = uId;
                }

                ListFunc.inserRowInDataBase("hspbts", dRow, StartupBase.SysObj);
            }
            // Set only after every insert returns, so the caller sees an edited table only after a
            // full save.
            StartUp.LastEditTable = newDataTable;
        }

        /// <summary>
        /// Checks in a fixed order. The first failure shows its message, moves focus to the field
        /// at fault and returns false. Only full success lets ConfirmGridView_OnOk save.
        /// </summary>
        private bool CheckValid()
        {
            if (!txtma_ts.CheckLostFocus())
            {
                ExMessageBox.Show(52, "Chưa vào mã tài sản!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtma_ts.IsFocus = true;
                return false;
            }
            if (!txtma_bpts.CheckLostFocus())
            {
                ExMessageBox.Show(53, "Chưa vào mã bpht!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtma_bpts.IsFocus = true;
                return false;
            }
            // The filter keeps rows with at least one non-empty key column. A grid of only blank
            // or null lines counts zero and is rejected with message 55.
            if (((DataView)GrdCt.DataSource).ToTable().Select("ma_sp NOT LIKE '' OR so_lsx NOT LIKE '' OR ma_bpht NOT LIKE '' OR tk_cp NOT LIKE '' OR ma_vv NOT LIKE ''").Count() == 0)
            {
                ExMessageBox.Show(55, "Chưa vào chi tiết!", MessageBoxButton.OK, MessageBoxImage.Information);
                GrdCt.Focus();
                return false;
            }
            // The stored procedure is asked whether the key pair already exists, for Add and Copy
            // only. Edit replaces its own rows, so it skips this check.
            if (StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Copy)
            {
                SqlCommand cmCheck = new SqlCommand();
                cmCheck.CommandText = "EXEC dbo.FAHSPBTS_Check @nam, @ky, @ma_ts, @ma_bpts ";
                cmCheck.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.nam;
                cmCheck.Parameters.Add("@ky", SqlDbType.Int).Value = StartUp.ky;
                cmCheck.Parameters.Add("@ma_bpts", SqlDbType.VarChar).Value = txtma_bpts.Text.Trim().ToString();
                cmCheck.Parameters.Add("@ma_ts", SqlDbType.VarChar).Value = txtma_ts.Text.Trim().ToString();
                var checkResult = Sql.ExcuteReader(cmCheck).Tables[0];

                if (checkResult.Rows.Count > 0)
                {
                    ExMessageBox.Show(1675, "Mã tài sản và mã bpsd đã có!", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtma_ts.IsFocus = true;
                    return false;
                }
            }

            // A copy, so the RowFilter and Sort set later do not reorder the grid the user sees.
            var table1 = ((DataView)GrdCt.DataSource).Table.Copy();
            var eDate = DateTime.MinValue;
            var dDate = DateTime.MinValue;
            string ngay_tu = string.Empty;
            string ngay_den = string.Empty;
            // Each row needs ngay_hl1, a valid period range and a non-zero he_so. The index i also
            // picks the cell to activate in GrdCt.Records.
            for (int i = 0; i < table1.DefaultView.Count; i++)
            {
                ngay_tu = table1.DefaultView[i]["ngay_hl1"].ToString();
                ngay_den = table1.DefaultView[i]["ngay_hl2"].ToString();
                if (ngay_tu == "")
                {
                    ExMessageBox.Show(1505, "Chưa nhập hiệu lực từ ngày!", MessageBoxButton.OK, MessageBoxImage.Information);
                    ((DataRecord)(GrdCt.Records[i])).Cells["ngay_hl1"].IsActive = true;
                    GrdCt.Focus();
                    return false;
                }
                else
                {
                    eDate = DateTime.Parse(ngay_tu);
                    // The from-date passes only when its day equals the day of NgayTC.GetStartDate
                    // for that date.
                    if (NgayTC.GetStartDate(eDate).Day != eDate.Day)
                    {
                        ExMessageBox.Show(20, "Hiệu lực từ ngày phải là ngày đầu kỳ!", MessageBoxButton.OK, MessageBoxImage.Information);
                        ((DataRecord)(GrdCt.Records[i])).Cells["ngay_hl1"].IsActive = true;
                        GrdCt.Focus();
                        return false;
                    }
                    else
                    {
                        if (ngay_den != "")
                        {
                            dDate = DateTime.Parse(ngay_den);
                            // The expected end is the dDate month's period start day, plus one
                            // month, minus one day. For example, with start day 1 and a to-date in
                            // March, the calculation gives 1 April minus one day, so only 31 March
                            // passes.
                            DateTime d = new DateTime(dDate.Year, dDate.Month, NgayTC.StartDate.Day).AddMonths(1).AddDays(-1);
                            if (d != dDate)
                            {
                                ExMessageBox.Show(24, "Hiệu lực đến ngày phải là ngày cuối kỳ!", MessageBoxButton.OK, MessageBoxImage.Information);
                                ((DataRecord)(GrdCt.Records[i])).Cells["ngay_hl2"].IsActive = true;
                                GrdCt.Focus();
                                return false;
                            }

                            // Equal from and to dates are allowed, which covers a one-day range.
                            if (eDate > dDate)
                            {
                                ExMessageBox.Show(1515, "Hiệu lực đến ngày phải lớn hơn hoặc bằng hiệu lực từ ngày!", MessageBoxButton.OK, MessageBoxImage.Information);
                                ((DataRecord)(GrdCt.Records[i])).Cells["ngay_hl2"].IsActive = true;
                                GrdCt.Focus();
                                return false;
                            }
                        }
                    }
                }

                // A missing or zero he_so is rejected. Any other value, including a negative one,
                // passes.
                if (table1.DefaultView[i]["he_so"] == DBNull.Value || Convert.ToDecimal(table1.DefaultView[i]["he_so"]) == 0)
                {
                    ExMessageBox.Show(1516, "Chưa nhập hệ số!", MessageBoxButton.OK, MessageBoxImage.Information);
                    ((DataRecord)(GrdCt.Records[i])).Cells["he_so"].IsActive = true;
                    GrdCt.Focus();
                    return false;
                }
            }
            // Parallel lists of ma_vv/ma_td4 pairs, validated together by Fahspbts_Checktd4.
            var lstVv = new List<string>();
            var lstTd4 = new List<string>();
            var drw = table1.DefaultView;
            // Uses the grid's RowFilter so the same rows are checked. The sort puts rows with
            // equal key columns next to each other, ordered by ngay_hl1.
            drw.RowFilter = ((DataView)GrdCt.DataSource).RowFilter;
            drw.Sort = "tk_cp,ma_bpht,ma_vv,so_lsx,ma_sp,ma_td4,ngay_hl1,ngay_hl2";

            // Compares each row with the next one. With equal keys, an overlap exists when the
            // next from-date is on or before the current to-date, or when the current row has no
            // to-date and so runs open-ended. For example, a row running January to March followed
            // by one starting February fails with message 1500.
            for (int i = 0; i < drw.Count - 1; i++)
            {
                var tkCp1 = drw[i]["tk_cp"].ToString().Trim();
                var tkCp2 = drw[i + 1]["tk_cp"].ToString().Trim();
                var ma_bpht1 = drw[i]["ma_bpht"].ToString().Trim();
                var ma_bpht2 = drw[i + 1]["ma_bpht"].ToString().Trim();
                var ma_vv1 = drw[i]["ma_vv"].ToString().Trim();
                var ma_vv2 = drw[i + 1]["ma_vv"].ToString().Trim();
                var so_lsx1 = drw[i]["so_lsx"].ToString().Trim();
                var so_lsx2 = drw[i + 1]["so_lsx"].ToString().Trim();
                var ma_sp1 = drw[i]["ma_sp"].ToString().Trim();
                var ma_sp2 = drw[i + 1]["ma_sp"].ToString().Trim();
                var ma_td41 = drw[i]["ma_td4"].ToString().Trim();
                var ma_td42 = drw[i + 1]["ma_td4"].ToString().Trim();
                DateTime ngay_hl11 = DateTime.MinValue;
                DateTime ngay_hl12 = DateTime.MinValue;
                DateTime ngay_hl21 = DateTime.MinValue;

                if (drw[i]["ngay_hl1"] != DBNull.Value)
                    ngay_hl11 = Convert.ToDateTime(drw[i]["ngay_hl1"]);
                if (drw[i + 1]["ngay_hl1"] != DBNull.Value)
                    ngay_hl12 = Convert.ToDateTime(drw[i + 1]["ngay_hl1"]);
                if (drw[i]["ngay_hl2"] != DBNull.Value)
                    ngay_hl21 = Convert.ToDateTime(drw[i]["ngay_hl2"]);
                if (tkCp1.Equals(tkCp2) && ma_bpht1.Equals(ma_bpht2) && ma_vv1.Equals(ma_vv2) && so_lsx1.Equals(so_lsx2) && ma_sp1.Equals(ma_sp2) && ma_td41.Equals(ma_td42) && ngay_hl11 <= ngay_hl12 && (ngay_hl21 == DateTime.MinValue || ngay_hl12 <= ngay_hl21))
                {
                    ExMessageBox.Show(1500, "Vào trùng chi tiết!", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
                // Inside the loop, only rows with a non-empty ma_td4 contribute a pair. The last
                // row is never visited here.
                if (ma_td41 != "")
                {
                    lstVv.Add(ma_vv1);
                    lstTd4.Add(ma_td41);
                }

            }
            // The loop stops one row before the end, so the last row's pair is added here whatever
            // its ma_td4 is. With a single row only that row's pair is collected.
            if (drw.Count > 0)
            {
                lstVv.Add(drw[drw.Count - 1]["ma_vv"].ToString().Trim());
                lstTd4.Add(drw[drw.Count - 1]["ma_td4"].ToString().Trim());
            }
            // This is reached with empty lists only when the view has no rows, because the last
            // row always adds a pair.
            if (lstVv.Count == 0) return true;
            // Both lists are sent as semicolon-joined strings in matching order, for example V1;V2
            // and T1;T2. The first returned row names the pair shown in message 1123.
            var cm = new SqlCommand("EXEC Fahspbts_Checktd4 @Lstvv, @Lsttd4");
            cm.Parameters.Add("@Lstvv", SqlDbType.VarChar).Value = string.Join(";", lstVv);
            cm.Parameters.Add("@Lsttd4", SqlDbType.VarChar).Value = string.Join(";", lstTd4);
            var dsRes = Sql.ExcuteReader(cm);
            if (dsRes.Tables[0].Rows.Count == 0) return true;
            var mvv = dsRes.Tables[0].Rows[0]["ma_vv"].ToString().Trim();
            var mTd4 = dsRes.Tables[0].Rows[0]["ma_td4"].ToString().Trim();
            ExMessageBox.Show(1123, string.Format("Mã dự toán [{0}], mã dự án [{1}] không hợp lệ!", mTd4, mvv), MessageBoxButton.OK, MessageBoxImage.Information);
            return false;
        }
        public void EnableEditMode(bool isEditMode)
        {
            // Toggles the shared edit-mode resource that NewRowCt consults.
            FormInEditMode.IsEditMode = isEditMode;
        }

        #region ================================EVENTS========================
        /// <summary>
        /// sự kiện ấn nút đồng ý
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // In view mode OK just closes, reporting no cancel.
            if (StartUp.currActionTask == ActionTask.View)
            {
                IsCancel = false;
                Close();
                return;
            }
            // Saves only after validation passes. The task is then reset and IsCancel cleared
            // before closing, so the caller sees a completed edit.
            if (CheckValid())
            {
                saveCustomer();
                StartUp.currActionTask = ActionTask.None;
                IsCancel = false;
                Close();
            }
        }
        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt+Enter in txtghi_chu inserts a line break at the caret and places the caret after
            // it.
            if (Keyboard.IsKeyDown(Key.Return) && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                TextBox tb = sender as TextBox;
                tb.SelectedText = Environment.NewLine;
                tb.SelectionStart = tb.SelectionStart + Environment.NewLine.Length;
                tb.SelectionLength = 0;
            }
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Stops Enter from moving focus out of txtghi_chu while Alt is held, so
            // txtghi_chu_PreviewKeyDown can insert the line break.
            if ((sender is TextBox && (sender as TextBox).Name == "txtghi_chu") && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                return false;
            }
            return base.IsEnterToPassObject(sender);
        }

        private void FormList_Closed(object sender, EventArgs e)
        {
            // Every close, including OK and Cancel, leaves StartUp with no current task.
            StartUp.currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Actions when cancel button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            // Cancel drops any edited table before closing.
            StartUp.LastEditTable = null;
            Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Escape clears LastEditTable but does not close the form here.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
                StartUp.LastEditTable = null;
        }
        /// <summary>
        /// Method to addd new row to datatable.
        /// </summary>
        private void NewRowCt()
        {
            // Adds a detail row only in edit mode. The first row takes tk_cp from the asset
            // lookup's result when there is one; later rows copy tk_cp from the last grid record.
            // Errors are logged, not rethrown.
            if (!FormInEditMode.IsEditMode) return;
            try
            {
                var dr = _ctbpht.NewRow();
                if (GrdCt.Records.Count == 0)
                {
                    if(txtma_ts.RowResult!=null)
                        dr["tk_cp"] = txtma_ts.RowResult["tk_cp"].ToString();
                }
                else
                {
                    dr["tk_cp"] = ((DataRecord)GrdCt.Records[GrdCt.Records.Count - 1]).Cells["tk_cp"].Value;
                }
                _ctbpht.Rows.Add(dr);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }


        }
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            // F4 adds a row and puts the cursor on its tk_cp cell. F8 deletes the active record
            // after a Yes answer; No is the default button.
            if (StartUp.currActionTask == ActionTask.View) return;
            switch (e.Key)
            {
                case Key.F4:
                    NewRowCt();
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    GrdCt.ActiveCell = ((DataRecord)GrdCt.ActiveRecord).Cells["tk_cp"];
                    break;
                case Key.F8:
                    if (
                        ExMessageBox.Show(2830, StartupBase.SysObj, "Có chắc chắn xóa không?", "Ledger Pro 11 .NET", MessageBoxButton.YesNo,
                        MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        break;
                    }
                    var record = GrdCt.ActiveRecord as DataRecord;
                    if (record != null)
                    {
                        int iCell = 0;
                        // iCell is the active cell's field index, or 0 when no cell is active.
                        // Pending cell edits are discarded before the row goes away.
                        iCell = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (iCell >= 0)
                        {
                            // The grid is bound to _ctbpht.DefaultView, so the record's data item
                            // is a row of _ctbpht, whatever the view's order.
                            _ctbpht.Rows.Remove((record.DataItem as DataRowView).Row);
                            // Commits the pending row states in the whole _ctbpht table. The last
                            // remaining record then becomes active.
                            _ctbpht.AcceptChanges();
                            if (GrdCt.Records.Count > 0)
                            {
                                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                            }
                        }
                    }
                    break;
            }
        }
        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            // New-record requests from the grid go through NewRowCt, so tk_cp is seeded the same
            // way as with F4.
            NewRowCt();
            return true;
        }
        private void GrdCt_PreviewEditModeEnded(object sender, EditModeEndedEventArgs e)
        {
        }

        private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            // After records are deleted, focus moves to the OK button.
            ConfirmGV.pnlButton.btnOk.Focus();
        }

        #endregion

        private void txtma_bpts_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Shows ten_bpts when M_LAN is "V" and ten_bpts2 otherwise; the label is cleared when
            // the lookup found nothing.
            if (txtma_bpts.RowResult == null)
                tblten_bpts.Text = "";
            else
            {
                tblten_bpts.Text = StartupBase.M_LAN == "V" ? txtma_bpts.RowResult["ten_bpts"].ToString() : txtma_bpts.RowResult["ten_bpts2"].ToString();

            }

        }
        private  void txtma_ts_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_ts.RowResult == null)
                tblten_ts.Text = "";
            else
            {
                tblten_ts.Text = StartupBase.M_LAN == "V" ? txtma_ts.RowResult["ten_ts"].ToString() : txtma_ts.RowResult["ten_ts2"].ToString();
                // In Add mode with an empty grid, one row is seeded with tk_cp, ma_bpht and ma_vv
                // from the chosen asset. Rows[0] is that new row because the table had no rows.
                if (StartUp.currActionTask == ActionTask.Add)
                {
                    if (GrdCt.Records.Count == 0)
                    {
                        _ctbpht.Rows.Add(_ctbpht.NewRow());
                        _ctbpht.Rows[0]["tk_cp"] = txtma_ts.RowResult["tk_cp"].ToString();
                        _ctbpht.Rows[0]["ma_bpht"] = txtma_ts.RowResult["ma_bpht"].ToString();
                        _ctbpht.Rows[0]["ma_vv"] = txtma_ts.RowResult["ma_vv"].ToString();
                    }

                }
            }
            // Rebuilt on every focus loss, so the ma_bpts choices follow the currently typed
            // so_the_ts prefix, with quotes doubled.
            txtma_bpts.Filter = "ma_bpts IN (SELECT ma_bpts FROM ctbpts WHERE so_the_ts LIKE '" + txtma_ts.Text.Trim().Replace("'", "''") + "%' )";
        }
    }
}

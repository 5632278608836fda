/*
 * Event handlers for a fixed-asset form. They react to keys and focus changes, keep the shared
 * StartUpTrans.DsTrans tables in step with what the user types, and write asset-decrease data
 * straight to the dmts table. Most grid and text handlers do nothing unless KbtsEditMode.Value is
 * true. Lookup boxes copy names into the header table (Tables[0]) and the detail table
 * (Tables[1]). The component grid GrdCtgt adds and removes rows of Tables[2]. Focus and selection
 * changes that must wait for WPF's own focus handling are posted through Dispatcher.BeginInvoke at
 * Background priority. The decrease tab edits a copy of DmtsInfo in a dialog, copies five fields
 * back, calls UpdateThoiGiamInfo to stamp audit fields, and then runs a parameterised UPDATE.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;

using System.Data;
using System.Data.SqlClient;

using LorlaNor;
using JalroTra;
using SmVoucherLib;
using SmDefine;
using SmErrorLib;

namespace GALMEVAN
{
    /// <summary>
    /// Interaction logic for FrmFATS.xaml
    /// </summary>
    public partial class FrmFATS : FormTrans
    {
        /// <summary>
        /// Reads the live key state through Keyboard.IsKeyDown rather than e.Key, so a chord counts
        /// as long as both keys are held when any key event arrives.
        /// </summary>
        void GrdCtgt_KeyDown(object sender, KeyEventArgs e)
        {
            if (!KbtsEditMode.Value) return;
            //--- Tạo mới một dòng
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // Ctrl+N adds a component row and makes the last record active, on the assumption
                // that the new row appears at the end of GrdCtgt.Records.
                NewRowCtctts();
                GrdCtgt.ActiveRecord = GrdCtgt.Records[GrdCtgt.Records.Count - 1];
            }

            //--- Ket thuc va ket qua
            if (Keyboard.IsKeyDown(Key.Tab) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // Ctrl+Tab commits the cell being edited before focus moves to the toolbar's save
                // button, so the typed value reaches the bound row before saving.
                GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                (base.Toolbar.FindName("btnSave") as ToolBarButton).Focus();
                // Marking the event handled stops the grid from also treating Tab as cell
                // navigation.
                e.Handled = true;
            } 
        }

        /// <summary>
        /// Handles F4 (add row) and F8 (delete row) on key release, and only in edit mode.
        /// </summary>
        void GrdCtgt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!KbtsEditMode.Value) return;

            switch (e.Key)
            {
                case Key.F4:
                    // Edit mode is started first so that the focused element is the cell editor,
                    // which the checks below then inspect.
                    GrdCtgt.ExecuteCommand(DataPresenterCommands.StartEditMode);
                    // Checks the type's simple name, so only an editor whose runtime class is
                    // exactly TextBoxAutoComplete takes this branch; its parent
                    // AutoCompleteTextBox must accept the current text, or no row is added.
                    if (Keyboard.FocusedElement.GetType().Name.Equals("TextBoxAutoComplete"))
                    {
                        AutoCompleteTextBox ctl = (Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl;
                        if (!ctl.CheckLostFocus()) return;
                    }
                    else if (GrdCtgt.ActiveCell != null)
                        if (GrdCtgt.ActiveCell.Field.GetType().Equals(typeof(NotEmptyField)))
                            if (GrdCtgt.ActiveCell.Value == DBNull.Value || string.IsNullOrEmpty(GrdCtgt.ActiveCell.Value.ToString().Trim())) return;
                    // A row is added only when the current cell is valid: for a NotEmptyField
                    // cell, a DBNull, empty or whitespace-only value blocks it.
                    NewRowCtctts();
                    GrdCtgt.ActiveRecord = GrdCtgt.Records[GrdCtgt.Records.Count - 1];
                    // Puts the cursor straight into the ten_ptkt cell of the new last record.
                    GrdCtgt.ActiveCell = (GrdCtgt.ActiveRecord as DataRecord).Cells["ten_ptkt"];
                    break;
                
                //--- Xoa dong ghi
                case Key.F8:                    
                    // The default button is No, so the row is kept unless the user confirms.
                    if (ExMessageBox.Show(1280, StartupBase.SysObj, "Có xóa dòng ghi hiện thời không?", "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) break;
                    var focusRcd = GrdCtgt.ActiveRecord as DataRecord;
                    if (focusRcd != null)
                    {
                        int focusIndex = 0;
                        int selIndex = 0;
                        var oldSelCell = GrdCtgt.ActiveCell;
                        //-- Xac dinh dong ghi muon focus dến khi tôn tai dòng ghi khác dòng ghi bị xoa
                        if (focusRcd.Index == 0)
                        {
                            // When the record being deleted is the only one, GrdCtgt_AddNewRecord
                            // is called first with null arguments.
                            if (GrdCtgt.Records.Count == 1) GrdCtgt_AddNewRecord(null, null);
                            focusIndex = focusRcd.Index;
                        }
                        else if (focusRcd.Index > 0)
                        {
                            focusIndex = focusRcd.Index - 1;
                        }
                        // The active cell's field index is taken before edits are discarded; with
                        // no active cell it is 0.
                        selIndex = GrdCtgt.ActiveCell == null ? 0 : GrdCtgt.ActiveCell.Field.Index;
                        // Pending cell edits are thrown away before the row is removed, so no
                        // half-edited value is written back into a row that is being deleted.
                        GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (selIndex >= 0)
                        {
                            // The row is taken from the record's own data item, whatever the
                            // view's sort and filter.
                            StartUpTrans.DsTrans.Tables[2].Rows.Remove((focusRcd.DataItem as DataRowView).Row);
                            // After the row is removed from Tables[2], AcceptChanges commits the
                            // table's pending state.
                            StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                            // The last remaining record becomes active, whatever position the
                            // deleted record had.
                            if (GrdCtgt.Records.Count > 0) GrdCtgt.ActiveRecord = GrdCtgt.Records[GrdCtgt.Records.Count - 1];
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// After a delete, commits the grid's edits and then moves focus to the save button. The
        /// focus move is queued at Background priority, so it runs after the dispatcher's
        /// higher-priority queued work.
        /// </summary>
        void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                (base.Toolbar.FindName("btnSave") as ToolBarButton).Focus();
            }));
        }

        /// <summary>
        /// Does the same as GrdCt_RecordDelete, but is attached to GrdCtgt's delete event.
        /// </summary>
        void GrdCtgt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                (base.Toolbar.FindName("btnSave") as ToolBarButton).Focus();
            }));
        }
        
        /// <summary>
        /// Switches the keyboard input language to en-US on every key press in the notes box,
        /// whether or not the form is in edit mode.
        /// </summary>
        void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            InputLanguageManager.Current.CurrentInputLanguage = new System.Globalization.CultureInfo("en-US");

            if (KbtsEditMode.Value)
            {
                // Only Alt, with no other modifier, together with Enter inserts a line break.
                // SelectedText replaces any selection with Environment.NewLine ("\r\n" on
                // Windows). The caret then moves past those two characters and the selection
                // collapses.
                if (Keyboard.Modifiers == ModifierKeys.Alt && Keyboard.IsKeyDown(Key.Return))
                {
                    System.Windows.Controls.TextBox ctl = sender as System.Windows.Controls.TextBox;
                    ctl.SelectedText = Environment.NewLine;
                    ctl.SelectionStart += Environment.NewLine.Length;
                    ctl.SelectionLength = 0;
                    e.Handled = true;
                }
                else if (Keyboard.IsKeyDown(Key.Return))
                {
                    (base.Toolbar.FindName("btnSave") as ToolBarButton).Focus();
                    // Handled keeps the TextBox from also processing Enter.
                    e.Handled = true;
                }
            }
        }


        /// <summary>
        /// When the asset-type lookup has a result, copies its name into the first row of the
        /// header view. M_LAN "V" picks ten_loai; any other value picks ten_loai2.
        /// </summary>
        void txtloai_ts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtloai_ts.RowResult != null)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0][SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? "ten_loai" : "ten_loai2"] = txtloai_ts.RowResult[SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? "ten_loai" : "ten_loai2"];
            }
        }

        void txtma_tg_ts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_tg_ts.RowResult != null)
            {
                // Nothing is copied unless the form's own M_LAN is "V", case-insensitively. The
                // target column still follows StartUpTrans.M_LAN, while the source is always
                // ten_tg_ts.
                if (base.M_LAN.ToUpper().Equals("V"))
                {
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0][SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? "ten_tg_ts" : "ten_tg_ts2"] = txtma_tg_ts.RowResult["ten_tg_ts"];
                }

                // Fills the description only when there is exactly one detail row and its
                // dien_giai is blank, so text the user typed is never overwritten.
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 1 && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["dien_giai"].ToString().Trim()))
                {
                    StartUpTrans.DsTrans.Tables[1].DefaultView[0]["dien_giai"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_tg_ts"];
                }
            }
        }

        void txtnh_ts3_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

        }

        void txtghi_chu_LostFocus(object sender, RoutedEventArgs e)
        {

        }
        
        void txtghi_chu_GotFocus(object sender, RoutedEventArgs e)
        {
            InputLanguageManager.Current.CurrentInputLanguage = new System.Globalization.CultureInfo("en-US");
        }

        /// <summary>
        /// An empty serial number defaults to the trimmed asset code. The same sender is then
        /// passed on to txtttp_GotFocus for its select-all behaviour.
        /// </summary>
        void txtso_hieu_ts_GotFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtso_hieu_ts.Text.Trim()))
                txtso_hieu_ts.Text = txtma_ts.Text.Trim();

            txtttp_GotFocus(sender, e);
        }

        /// <summary>
        /// Handles both NumericTextBox and XamMaskedEditor: the sender's ancestor of each type is
        /// looked up, and the numeric one is tried first.
        /// </summary>
        void Numeric_GotFocus(object sender, RoutedEventArgs e)
        {
            // Phai bat dau qua trinh khac de tranh loi cap nhat so lieu len Gird        
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (JalroTra.ControlLib.ControlFunction.GetParentControl(sender as DependencyObject, typeof(NumericTextBox)) as NumericTextBox != null)
                {// present NumericTextBox
                    NumericTextBox ctl = JalroTra.ControlLib.ControlFunction.GetParentControl(sender as DependencyObject, typeof(NumericTextBox)) as NumericTextBox;
                    // A null, DBNull or blank value selects everything in the box.
                    if (ctl.Value == null || ctl.Value == DBNull.Value || string.IsNullOrEmpty(ctl.Value.ToString().Trim()))
                    {
                        ctl.SelectAll();
                        return;
                    }
                    // Otherwise the selection runs from the start over the length of the value's
                    // string form; a value of 1500, for example, selects 4 characters.
                    ctl.SelectionStart = 0;
                    ctl.SelectionLength = ctl.Value.ToString().Length;
                }
                else
                {//present MaskedTextBox
                    XamMaskedEditor ctl = JalroTra.ControlLib.ControlFunction.GetParentControl(sender as DependencyObject, typeof(XamMaskedEditor)) as XamMaskedEditor;
                    if (ctl.Value == null || ctl.Value == DBNull.Value || string.IsNullOrEmpty(ctl.Value.ToString().Trim()))
                    {
                        ctl.SelectAll();
                        return;
                    }
                    ctl.SelectionStart = 0;
                    ctl.SelectionLength = ctl.Value.ToString().Length;
                }
            }));
        }

        /// <summary>
        /// On close, StartUp.sqlTableName is rolled back through RollbackMadm whenever an action
        /// task is in progress, that is, whenever currActionTask is not the enum's default.
        /// </summary>
        private void FormMain_Closing(object sender, CancelEventArgs e)
        {
            if (StartUp.currActionTask != default(ActionTask))
                LorlaNor.SysFunc.RollbackMadm(BindingSysObj, StartUp.sqlTableName);

            // Outside edit mode the close is explicitly allowed; in edit mode e.Cancel stays as it
            // came in.
            if (!KbtsEditMode.Value)
                e.Cancel = false;
        }
        #region --- GrdCt_PreviewKeyUp ---
        void txtngay_kh0_LostFocus(object sender, RoutedEventArgs e)
        {
            // new DateTime() is DateTime.MinValue, so an unset start-of-use date takes the
            // depreciation start date.
            if (txtngay_dvsd.dValue == new DateTime())
            {
                txtngay_dvsd.Value = txtngay_kh0.Value;
            }            
        }

        /// <summary>
        /// When the number of depreciation periods is set and not zero, recomputes the per-period
        /// amount and the remaining value for every detail row in view order.
        /// </summary>
        void txtso_ky_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtso_ky_kh.Value != null && txtso_ky_kh.nValue != 0)
            {
                for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                {
                    // Convert.ToDecimal throws on DBNull, so these three columns must hold numbers
                    // in every detail row.
                    decimal gt_kh_ky = Convert.ToDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gt_kh_ky"]);
                    decimal nguyen_gia = Convert.ToDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["nguyen_gia"]);
                    decimal gt_da_kh = Convert.ToDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gt_da_kh"]);
                        
                    // With option M_PP_KH equal to "2", the remaining value is spread over the
                    // periods; otherwise the full cost is. For example, cost 1200, already
                    // depreciated 200 and 10 periods give 100 per period under "2" and 120
                    // otherwise, each rounded to StartUpTrans.M_ROUND.
                    if (BindingSysObj.GetOption("M_PP_KH").ToString().Equals("2"))
                        StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gt_kh_ky"] = LorlaNor.SysFunc.Round((nguyen_gia - gt_da_kh) / txtso_ky_kh.nValue, StartUpTrans.M_ROUND);
                    else
                        StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gt_kh_ky"] = LorlaNor.SysFunc.Round(nguyen_gia / txtso_ky_kh.nValue, StartUpTrans.M_ROUND);

                    // The remaining value is cost minus depreciation to date, for example 1200 -
                    // 200 = 1000, whatever the depreciation method.
                    StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gt_cl"] = nguyen_gia - gt_da_kh;
                }
            }
        }

        void txtnam_sx_GotFocus(object sender, RoutedEventArgs e)
        {
            txtnam_sx.SelectAll();
        }

        /// <summary>
        /// Selects the whole text only if nothing is already selected. This is deferred so that it
        /// runs after the control's own focus handling has placed the caret.
        /// </summary>
        void txtttp_GotFocus(object sender, RoutedEventArgs e)
        {
            // Phai chay theo trinh tu nhat dinh sau do moi select dc highlight
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    var ctl = sender as TextBoxAutoComplete;
                    if (ctl.SelectionLength == 0) { ctl.SelectionLength = ctl.Text.Length; }
                }));
        }
        #endregion
        
        void GrdCt_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void txtngay_kh1_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {

        }
        //-------------------------------
        // Giảm tài sản
        //-------------------------------

        #region --- Sua tai san giam ---

        //--- Validate check Ngay kh1 vs ngay giam
        private void txtngay_giam_LostFocus(object sender, RoutedEventArgs e)
        {
            // Skipped for empty dates and in View mode.
            if (txtngay_giam.Value != null && txtngay_giam.Value.GetType() != typeof(DBNull) && StartUp.currActionTask != ActionTask.View)
            {
                // Tag works as a re-entry flag: it is false while the warning is waiting to show,
                // so the focus change caused by the message box does not check again. (bool)
                // requires Tag to hold a bool.
                if (txtngay_giam.Value != null && ((bool)txtngay_giam.Tag))
                {
                    // The decrease date must be on or after the purchase date in DmtsInfo's first
                    // row; an equal date passes.
                    if (!(((DateTime)txtngay_giam.Value).CompareTo((DateTime)DmtsInfo.Rows[0]["ngay_mua"]) >= 0))
                    {
                        txtngay_giam.Tag = false;
                        e.Handled = true;
                        // The message and the return of focus are posted to the dispatcher, so
                        // they happen after the current focus change completes. After that, Tag is
                        // re-armed.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                        {
                            ExMessageBox.Show(485, StartupBase.SysObj, 
                                "Ngày giảm tài sản phải sau ngày mua!", "Xac nhan nhap lieu", 
                                MessageBoxButton.OK,MessageBoxImage.Asterisk);
                            txtngay_giam.Tag = true;
                            txtngay_giam.Focus();
                        }));
                    }

                    // This runs even when the date was rejected: an empty depreciation-end date
                    // takes the decrease date.
                    if (txtngay_kh1.Value == null)
                    {
                        txtngay_kh1.Value = txtngay_giam.Value;
                    }
                }
            }
        }

        private void txtngay_kh1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtngay_kh1.Value != null && txtngay_giam.Value != null && txtngay_kh1.Value.GetType() != typeof(DBNull) && txtngay_giam.Value.GetType() != typeof(DBNull) && StartUp.currActionTask != ActionTask.View)
            {
                if (txtngay_kh1.Value != null && ((bool)txtngay_kh1.Tag))
                {
                    // Year*13+Month gives each year-month one number, because months never exceed
                    // 12. May 2023 gives 26304 and June 2023 gives 26305, so only dates in the
                    // same month as the decrease date pass.
                    if (!(((DateTime)txtngay_kh1.Value).Year * 13 + ((DateTime)txtngay_kh1.Value).Month == ((DateTime)txtngay_giam.Value).Year * 13 + ((DateTime)txtngay_giam.Value).Month))
                    {
                        txtngay_kh1.Tag = false;
                        e.Handled = true;
                        // Same deferred warning as for the decrease date, except that focus is not
                        // returned to this box.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                        {
                            ExMessageBox.Show(495, StartupBase.SysObj,
                                "Ngày kết thúc khấu hao phải thuộc tháng giảm!", "Xac nhan nhap lieu",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtngay_kh1.Tag = true;
                        }));
                    }
                }
            }
        }

        private void txtma_giam_ts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Shows the decrease reason's name in the language given by the system option M_LAN,
            // and clears it when the lookup found nothing.
            tblten_giam_ts.Text = txtma_giam_ts.RowResult == null
                                            ? ""
                                            : StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V")
                                                ? txtma_giam_ts.RowResult["ten_tg_ts"].ToString()
                                                : txtma_giam_ts.RowResult["ten_tg_ts2"].ToString();
        }

        /// <summary>
        /// After confirmation, clears the decrease fields on the in-memory asset row and in dmts,
        /// keeping the two in step.
        /// </summary>
        private void DelGiamts()
        {
            if (ExMessageBox.Show(980, StartupBase.SysObj, "Có chắc chắn xóa không?", "Thông báo",
                                          MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                    MessageBoxResult.No)
            { return; }

            //-- Format Update
            var dr = DmtsInfo.Rows[0];
            // Text fields are blanked with "" and date fields with DBNull. The SQL below does the
            // same, writing '' and NULL.
            dr["ma_giam_ts"] = "";
            dr["ngay_giam"] = DBNull.Value;
            dr["ngay_kh1"] = DBNull.Value;
            dr["so_ct"] = "";
            dr["ly_do_giam"] = "";
            
            // Must run before the command is built, because @Date and @Time read date_giam and
            // time_giam, which this call sets.
            UpdateThoiGiamInfo(dr);

            // Commits the row's edits so that DmtsInfo no longer reports pending changes. The
            // database is written separately by the UPDATE below.
            DmtsInfo.AcceptChanges();

            // The CASE expressions fill the first-time stamps (the columns ending in 0) only where
            // the database still has NULL, '' or 0, as UpdateThoiGiamInfo does in memory. The
            // latest-change stamps are always overwritten.
            var strSql = "UPDATE dmts SET ma_giam_ts = '',\r\n" +
                @"                                                        ngay_giam = NULL, ngay_kh1 = NULL,
                                                        so_ct = '', ly_do_giam = '',
                                    date_giam0 = CASE WHEN date_giam0 IS NULL THEN @Date ELSE date_giam0 END, 
                                    time_giam0 = CASE WHEN ISNULL(time_giam0, '') = '' THEN @Time ELSE time_giam0 END, 
                                    user_id_giam0 = CASE WHEN ISNULL(user_id_giam0, 0) = 0 THEN @User_id ELSE user_id_giam0 END,
                                    date_giam = @Date, time_giam = @Time, user_id_giam = @User_id,
                                    date_thoi0 = CASE WHEN date_thoi0 IS NULL THEN @Date ELSE date_thoi0 END, 
                                    time_thoi0 = CASE WHEN ISNULL(time_thoi0, '') = '' THEN @Time ELSE time_thoi0 END, 
                                    user_id_thoi0 = CASE WHEN ISNULL(user_id_thoi0, 0) = 0 THEN @User_id ELSE user_id_thoi0 END,
                                    date_thoi = @Date, time_thoi = @Time, user_id_thoi = @User_id--,
                                                        --date_giam0 = NULL, time_giam0 = NULL, user_id_giam0 = NULL,
                                                        --date_giam = NULL, time_giam = NULL, user_id_giam = NULL
                                                     WHERE so_the_ts = @So_the_ts";


            var cmd = new SqlCommand(strSql);
            cmd.Parameters.Add("@so_the_ts", SqlDbType.VarChar).Value = DmtsInfo.Rows[0]["so_the_ts"];
            cmd.Parameters.Add("@Date", SqlDbType.SmallDateTime).Value = dr["date_giam"];
            cmd.Parameters.Add("@Time", SqlDbType.VarChar).Value = dr["time_giam"];
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            // The row is chosen by so_the_ts, taken from DmtsInfo's first row.
            Sql.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Delete goes to DelGiamts. View and Edit open FrmGiamts on a copy of DmtsInfo, so
        /// cancelling the dialog leaves the form's data untouched.
        /// </summary>
        private void EditGiamts(ActionTask mode)
        {
            if (mode == ActionTask.Delete)
                DelGiamts();
            else
            {
                var frm = new FrmGiamts();
                var tmpSource = DmtsInfo.Copy();
                frm.DataContext = tmpSource;
                frm.Title = SysFunc.Cat_Dau("Sửa giảm tài sản");
                // Any language other than "V" replaces the title with plain English.
                if (StartUpTrans.M_LAN != "V") frm.Title = "Edit";

                if (mode == ActionTask.View)
                {
                    frm.Title = SysFunc.Cat_Dau("Xem giảm tài sản");
                    if (StartUpTrans.M_LAN != "V") frm.Title = "View";
                }
                    
                frm.Mode = mode;

                if (frm.ShowDialog() == true)
                {
                    // View mode writes nothing, even when the dialog returns true.
                    if (mode == ActionTask.View) return;

                    // Only these five fields are copied back from the dialog's copy; any other
                    // change made there is dropped.
                    var r = DmtsInfo.Rows[0];
                    r["ma_giam_ts"] = tmpSource.Rows[0]["ma_giam_ts"];
                    r["ngay_giam"] = tmpSource.Rows[0]["ngay_giam"];
                    r["ngay_kh1"] = tmpSource.Rows[0]["ngay_kh1"];
                    r["so_ct"] = tmpSource.Rows[0]["so_ct"];
                    r["ly_do_giam"] = tmpSource.Rows[0]["ly_do_giam"];

                    // Sets the audit stamps that @Date and @Time read below.
                    UpdateThoiGiamInfo(r);

                    DmtsInfo.AcceptChanges();

                    // Same stamping pattern as DelGiamts, but the decrease fields take the
                    // dialog's values instead of being cleared.
                    var strSql = "UPDATE dmts SET ma_giam_ts = @Ma_giam_ts,\r\n" +
                                            @"                                    ngay_giam = @Ngay_giam, ngay_kh1 = @Ngay_kh1,
                                    so_ct = @So_ct, ly_do_giam = @Ly_do_giam,
                                    date_giam0 = CASE WHEN date_giam0 IS NULL THEN @Date ELSE date_giam0 END, 
                                    time_giam0 = CASE WHEN ISNULL(time_giam0, '') = '' THEN @Time ELSE time_giam0 END, 
                                    user_id_giam0 = CASE WHEN ISNULL(user_id_giam0, 0) = 0 THEN @User_id ELSE user_id_giam0 END,
                                    date_giam = @Date, time_giam = @Time, user_id_giam = @User_id,
                                    date_thoi0 = CASE WHEN date_thoi0 IS NULL THEN @Date ELSE date_thoi0 END, 
                                    time_thoi0 = CASE WHEN ISNULL(time_thoi0, '') = '' THEN @Time ELSE time_thoi0 END, 
                                    user_id_thoi0 = CASE WHEN ISNULL(user_id_thoi0, 0) = 0 THEN @User_id ELSE user_id_thoi0 END,
                                    date_thoi = @Date, time_thoi = @Time, user_id_thoi = @User_id        
                                 WHERE so_the_ts = @So_the_ts";

                    var cmd = new SqlCommand(strSql);
                    cmd.Parameters.Add("@so_the_ts", SqlDbType.VarChar).Value = DmtsInfo.Rows[0]["so_the_ts"];
                    cmd.Parameters.Add("@Ma_giam_ts", SqlDbType.VarChar).Value = tmpSource.Rows[0]["ma_giam_ts"];
                    cmd.Parameters.Add("@Ngay_giam", SqlDbType.SmallDateTime).Value = tmpSource.Rows[0]["ngay_giam"];
                    cmd.Parameters.Add("@Ngay_kh1", SqlDbType.SmallDateTime).Value = tmpSource.Rows[0]["ngay_kh1"];
                    cmd.Parameters.Add("@So_ct", SqlDbType.VarChar).Value = tmpSource.Rows[0]["so_ct"];
                    // The reason is sent as NVarChar and the other text fields as VarChar.
                    cmd.Parameters.Add("@Ly_do_giam", SqlDbType.NVarChar).Value = tmpSource.Rows[0]["ly_do_giam"];
                    cmd.Parameters.Add("@Date", SqlDbType.SmallDateTime).Value = r["date_giam"];
                    cmd.Parameters.Add("@Time", SqlDbType.VarChar).Value = r["time_giam"];
                    cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
                    Sql.ExcuteNonQuery(cmd);
                }
            }
        }

        #endregion

        //-------------------------------
        // Thôi kháu hao
        //-------------------------------

        #region --- Thoi kh ---

        private void UpdateThoiGiamInfo(DataRow r)
        {
            // Stamps the current date, time (24-hour HH:mm:ss) and user on both the decrease
            // (giam) and stop-depreciation (thoi) fields at once.
            r["date_giam"] = r["date_thoi"] = DateTime.Now.Date;
            r["time_giam"] = r["time_thoi"] = DateTime.Now.ToString("HH:mm:ss");

            r["user_id_giam"] = r["user_id_thoi"] = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            r["user_name_giam"] = r["user_name_thoi"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];

            // The first-time fields ending in 0 are filled only when unset, so they keep the first
            // change while the plain fields follow the latest one.
            if (r["date_giam0"] == null || r["date_giam0"] == DBNull.Value)
                r["date_giam0"] = r["date_giam"];

            // DBNull.ToString() returns an empty string, so a DBNull time counts as unset.
            if (r["time_giam0"] == null || r["time_giam0"].ToString().Trim() == "")
                r["time_giam0"] = r["time_giam"];

            // A user id is unset when Parsedecimal with default 0 yields 0.
            if (r["user_id_giam0"] == null || Parsedecimal(r["user_id_giam0"], 0) == 0)
                r["user_id_giam0"] = r["user_id_giam"];

            if (r["user_name_giam0"] == null || r["user_name_giam0"].ToString().Trim() == "")
                r["user_name_giam0"] = r["user_name_giam"];


            if (r["date_thoi0"] == null || r["date_thoi0"] == DBNull.Value)
                r["date_thoi0"] = r["date_thoi"];

            if (r["time_thoi0"] == null || r["time_thoi0"].ToString().Trim() == "")
                r["time_thoi0"] = r["time_thoi"];

            if (r["user_id_thoi0"] == null || Parsedecimal(r["user_id_thoi0"], 0) == 0)
                r["user_id_thoi0"] = r["user_id_thoi"];

            if (r["user_name_thoi0"] == null || r["user_name_thoi0"].ToString().Trim() == "")
                r["user_name_thoi0"] = r["user_name_thoi"];
        }
        #endregion

        /// <summary>
        /// Works only for menu type TDTS. Unmodified F2, F3 and F8 on the decrease or
        /// stop-depreciation tab mean View, Edit and Delete. The tab is identified by its Name, so
        /// renaming a tab in XAML disconnects its keys.
        /// </summary>
        private void FormMain_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (StartUp.Menu_type == "TDTS")
            {
                if (TabInfor.SelectedItem != null)
                {
                    var itemTab = TabInfor.SelectedItem as System.Windows.Controls.TabItem;

                    switch (itemTab.Name)
                    {
                        case "TabGiamts":
                            // Any held modifier, such as Ctrl+F3, leaves the key to other
                            // handlers.
                            if (Keyboard.Modifiers != ModifierKeys.None)
                                break;

                            switch (e.Key)
                            {
                                case Key.F2:
                                    EditGiamts(ActionTask.View);
                                    break;

                                case Key.F3:
                                    EditGiamts(ActionTask.Edit);
                                    break;

                                case Key.F8:
                                    EditGiamts(ActionTask.Delete);
                                    break;
                            }
                            break;

                        case "tabThoikc":
                            if (Keyboard.Modifiers != ModifierKeys.None)
                                break;

                            switch (e.Key)
                            {
                                case Key.F2:
                                    EditThoikh(ActionTask.View);
                                    break;

                                case Key.F3:
                                    EditThoikh(ActionTask.Edit);
                                    break;

                                case Key.F8:
                                    EditThoikh(ActionTask.Delete);
                                    break;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// On the suspension grid, unmodified F2, F3, F4 and F8 call the view, edit, new and delete
        /// suspension methods; any key with a modifier is ignored.
        /// </summary>
        private void GrdCtTamdung_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers != ModifierKeys.None)
                return;

            switch (e.Key)
            {
                case Key.F2:
                    EditTamdung(ActionTask.View);
                    break;

                case Key.F3:
                    EditTamdung(ActionTask.Edit);
                    break;

                case Key.F4:
                    NewTamdung();
                    break;

                case Key.F8:
                    DelTamdung();
                    break;
            }
        }

        
    }
}

/*
 * Backs a WPF dialog that edits one header row, held in the form's DataContext table, together
 * with a grid of detail rows bound to Source. On load it fills lookup labels and records the
 * header's stt and tk as they were before editing. The grid handlers add rows (on entry into an
 * empty grid, F4, Ctrl+N) and remove them (F8, or leaving tk blank and answering No). Confirmation
 * runs IsValid, which checks the header fields, asks Provider about uniqueness and rejects
 * duplicate detail rows. The static IsReadOnly flag blocks all these edits and swaps OK for Close.
 */
namespace Gldmpb
{
    // ReSharper disable once PartialTypeWithSinglePart
    // ReSharper disable once RedundantNameQualifier
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.DataPresenter.Events;
    using Infragistics.Windows.Editors;
    using JalroTra;
    using JalroTra.ControlLib;
    using LordeVik;
    using SmDefine;
    using SmErrorLib;
    using LorlaNor;
    using System.Diagnostics;


    /// <summary>
    /// Interaction logic for GldmpbF3.xaml
    /// </summary>
    public partial class GldmpbF3 : Form
    {
        #region Variables

        /// <summary>
        /// Private copy of the reference to  our data source
        /// </summary>
        private DataTable _src;


        /// <summary>
        /// The _oldStt holding a decimal value representing the value of stt before editting.
        /// </summary>
        private decimal _oldStt = 0;
        /// <summary>
        /// The _OldTk holding a string representing the value of tk before editting
        /// </summary>
        private string _oldTk = "";

        #endregion

        #region Default Constructor

        public GldmpbF3()
        {
            // The XAML controls must exist before BindingSysObj and the icon are set.
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }

        #endregion


        private void txtPb_vv_yn_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                // Return or Tab with no modifier moves focus into the detail grid. The focus
                // change is queued at Background priority so it runs after the key event has
                // finished.
                if (e.Key == Key.Return || e.Key==Key.Tab)
                {
                    // Focus content
                    Dispatcher.BeginInvoke(new Action(() => GrdCt.Focus()),
                                           System.Windows.Threading.DispatcherPriority.Background);
                }
            }
        }
        private void txtPb_vv_yn_LostFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
            }), System.Windows.Threading.DispatcherPriority.Background); 
        }
        /// <summary>
        /// Access to the data bound to the inputGrid
        /// </summary>
        public DataTable Source
        { // ReSharper disable once ConvertToAutoProperty
            get { return _src; }
            set
            {
                // Assigning the same table again does nothing, so the grid is not rebound. A new
                // table must be non-null, because its DefaultView is read.
                if (_src == value) return;
                _src = value;
                // The grid shows the table's default view, so rows added to or removed from _src
                // appear in the grid at once.
                GrdCt.DataSource = _src.DefaultView;
            }
        }
        public DataProvider Provider { get; set; }

        private void LoadForm()
        {
            // Takes the field list of the dmpb table so the name box accepts no more characters
            // than the ten_bt column holds.
            DataTable tb = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, "dmpb");
            txtTen_bt.MaxLength = ListFunc.GetLengthColumn(tb, "ten_bt");
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            txtTk.SearchInit();
            // SearchInit fills RowResult from the current code. The label shows ten_tk when M_LAN
            // is "V" and ten_tk2 otherwise; with no match the label is left as it is.
            if (txtTk.RowResult != null)
            {
                if (StartupBase.M_LAN == "V") lblTen_tk.Text = txtTk.RowResult["ten_tk"].ToString();
                else lblTen_tk.Text = txtTk.RowResult["ten_tk2"].ToString(); 
            }
            // A blank unit code takes the default from SysObj before the lookup runs, so a new
            // entry shows the default unit and its name.
            txtMa_dvcs.Text = txtMa_dvcs.Text.Trim() == "" ? StartupBase.SysObj.M_ma_dvcs : txtMa_dvcs.Text;
            txtMa_dvcs.SearchInit();
            if (txtMa_dvcs.RowResult != null)
            {
                if (StartupBase.M_LAN == "V") txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs"].ToString();
                else txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
            }
            // Row 0 of the DataContext table is the header being edited. The cast to decimal needs
            // stt to hold a boxed decimal.
            DataTable inputTable = DataContext as DataTable;
            this._oldStt = (decimal)inputTable.Rows[0]["stt"];
            this._oldTk = inputTable.Rows[0]["tk"].ToString().Trim();
            // For Add or Copy the old tk is cleared. Any non-empty tk then differs from it, so
            // IsValid always checks the new tk with the provider.
            if (StartUp.currentTask == ActionTask.Add || StartUp.currentTask == ActionTask.Copy)
                this._oldTk = "";
            // Read-only mode shows only Close and focuses it. Edit mode shows only OK and starts
            // at stt.
            if (IsReadOnly)
            {
                btnOk.Visibility = Visibility.Hidden;
                btnClose.Visibility = Visibility.Visible;
                btnClose.Focus();

            }
            else
            {
                btnOk.Visibility = Visibility.Visible;
                btnClose.Visibility = Visibility.Hidden;
                txtStt.Focus();
            }
        }
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as TextBox;
            if (txt != null)
            {

                // Selecting the whole text on focus lets typing replace the old value.
                txt.SelectAll();
            }
        }
        private void txtNum_GotFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as NumericTextBox;
            if (txt != null)
            {
                txt.SelectAll();
            }
        }
        private void OkCancelButton_OnOk(object sender, RoutedEventArgs e)
        {
            // The dialog result is set only when every check in IsValid passes. Each failed check
            // has already shown its own message.
            if (!IsValid) return;
            DialogResult = true;
        }

        private void OkCancelButton_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void GrdCt_GotFocus(object sender, RoutedEventArgs e)
        {
            // Entering an empty grid in edit mode adds one blank detail row, so there is a row to
            // type into.
            if (IsReadOnly) return;

            if (GrdCt.Records.Count > 0) return;
            NewRowCt();
        }
        private void GrdCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            // Only the tk column is handled, and only while a cell is active.
            if (IsReadOnly) return;

            if (GrdCt.ActiveCell != null)
            {
                string field = e.Cell.Field.Name;
                switch (field)
                {
                    case "tk":
                        {
                            // A null editor value leaves the row as it is, with no prompt.
                            if (e.Editor.Value == null) return;
                            AutoCompleteTextBox tk = (e.Editor as ControlHostEditor).GetAutoCompleteControl();
                            Debug.WriteLine(tk.Text, "Tk");
                            // A blank tk shows a Yes/No prompt that defaults to No. No removes the
                            // row's own DataRow and moves focus to the first child of btnOk. Yes
                            // makes the cell active again so the account can be entered. Both
                            // focus moves are deferred until the grid has finished leaving edit
                            // mode.
                            if (tk.Text.Trim() == "")
                            {
                                if (ExMessageBox.Show(760, StartupBase.SysObj, "Có nhập tiếp không?", "",
                                    MessageBoxButton.YesNo, MessageBoxImage.Question,
                                    MessageBoxResult.No) == MessageBoxResult.No)
                                {
                                    Source.Rows.Remove(((e.Cell.Record.DataItem) as DataRowView).Row);
                                    //Footer Button OK get focus
                                    Dispatcher.BeginInvoke(new Action(() => btnOk.Children[0].Focus()),
                                                           System.Windows.Threading.
                                                               DispatcherPriority.Background);
                                }
                                else
                                    Dispatcher.BeginInvoke(new Action(() => e.Cell.IsActive = true),
                                                           System.Windows.Threading.
                                                               DispatcherPriority.Background);

                            }
                            else
                            {
                                // A resolved lookup copies the account name into the row's ten_tk
                                // cell. For languages other than "V" it shows ten_tk2 in that cell
                                // and also writes ten_tk2 to the underlying row.
                                if (tk.RowResult != null)
                                {
                                    if (StartupBase.M_LAN == "V") e.Cell.Record.Cells["ten_tk"].Value = tk.RowResult["ten_tk"];
                                    else
                                    {
                                        e.Cell.Record.Cells["ten_tk"].Value = tk.RowResult["ten_tk2"];
                                        (e.Cell.Record.DataItem as DataRowView)["ten_tk2"] = tk.RowResult["ten_tk2"];
                                    }
                                }
                            }
                            break;
                        }
                }
            }
        }

        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            // Always adds a row and returns true. F8 calls it with null arguments, so it must not
            // read them.
            NewRowCt();
            return true;
        }

        private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            // Focus to next control
            Dispatcher.BeginInvoke(new Action(() => btnOk.Focus()),
                                   System.Windows.Threading.DispatcherPriority.Background);
        }

        private void GrdCt_RecordActivating(object sender, RecordActivatingEventArgs e)
        {

        }

        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (IsReadOnly) return;
            DataRecord rec;
            switch (e.Key)
            {
                case Key.F4:
                    rec = GrdCt.ActiveRecord as DataRecord;
                    if (rec == null) return;
                    // F4 adds a row only when the active record already has a tk. The new row is
                    // taken to be the last record, and it and its tk cell become active.
                    if (rec.Cells["tk"].Value == null || rec.Cells["tk"].Value.ToString() == "") return;
                    NewRowCt();
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    GrdCt.ActiveCell = ((GrdCt.ActiveRecord as DataRecord).Cells["tk"]);
                    break;
                case Key.F8:
                    // F8 asks for confirmation first; answering No, the default, leaves the grid
                    // unchanged.
                    if (ExMessageBox.Show(770, StartupBase.SysObj, "Có chắc chắn xóa không?", "Fast Book 11 .NET",
                          MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        break;
                    }
                    rec = GrdCt.ActiveRecord as DataRecord;
                    if (rec == null) break;
                    int indx = 0;
                    int fieldIndx = 0;
                    // delete current record
                    if (rec.Index == 0)
                    {
                        // When the only record is deleted, a blank row is added first, so the grid
                        // still holds one row afterwards.
                        if (GrdCt.Records.Count == 1) GrdCt_AddNewRecord(null,null);
                    }
                    else if (rec.Index == GrdCt.Records.Count - 1)
                        indx = rec.Index - 1;
                    // Pending edits in the active cell are discarded before the row is removed.
                    fieldIndx = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;
                    GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                    if (fieldIndx < 0) break;
                    // Removes the record's own row, whatever the view's order.
                    Source.Rows.Remove((rec.DataItem as DataRowView).Row);
                    // AcceptChanges commits the table's pending row states after the removal.
                    Source.AcceptChanges();
                    // The last remaining record becomes active; for example, deleting the second
                    // of three records leaves two and activates the second.
                    if (GrdCt.Records.Count > 0)
                    {
                        GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    }
                    break;

            }
        }
        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            if (IsReadOnly) return;
            // Ctrl+N is detected from the live key state, so either Ctrl key together with N
            // works. It then adds and activates a row like F4, with the same requirement of a
            // non-empty tk.
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                var rec = GrdCt.ActiveRecord as DataRecord;
                if (rec == null) return;
                if (rec.Cells["tk"].Value == null || rec.Cells["tk"].Value.ToString() == "") return;
                NewRowCt();
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                GrdCt.ActiveCell = ((GrdCt.Records[GrdCt.Records.Count - 1] as DataRecord).Cells["tk"]);
            }
        }
        private void NewRowCt()
        {
            if (IsReadOnly) return;
            try
            {
                // Each new detail row gets the form's Stt_rec, which links it to the header.
                // Exceptions, such as Source not yet being set, are logged and not rethrown.
                DataRow rowCt = Source.NewRow();
                rowCt["stt_rec"] = Stt_rec;
                Source.Rows.Add(rowCt);
            }
            catch (System.Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        private bool IsValid
        {
            // The checks run in a fixed order, and the first one that fails shows its message,
            // moves focus where needed and returns false. The order is name, credit account, unit,
            // stt uniqueness, tk uniqueness, at least one detail row, and no duplicate detail
            // rows.
            get 
            {
                // Check stt
                if (txtTen_bt.Text.Trim() == "")
                {
                    ExMessageBox.Show(775, StartupBase.SysObj, "Chưa vào tên bút toán!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                    txtTen_bt.Focus();
                    return false;
                }
                // CheckLostFocus runs the lookup's own validation, and the field must also be
                // non-blank.
                if (!txtTk.CheckLostFocus() || txtTk.Text.Trim() == "")
                {
                    ExMessageBox.Show(780, StartupBase.SysObj, "Chưa vào tk có!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                    Dispatcher.BeginInvoke(new Action(() => txtTk.IsFocus = true),
                                           System.Windows.Threading.DispatcherPriority.Background);
                    return false;
                }
                if (!txtMa_dvcs.CheckLostFocus() || txtMa_dvcs.Text.Trim() == "")
                {
                    ExMessageBox.Show(1780, StartupBase.SysObj, "Chưa vào mã ĐVCS!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                    Dispatcher.BeginInvoke(new Action(() => txtMa_dvcs.IsFocus = true),
                                           System.Windows.Threading.DispatcherPriority.Background);
                    return false;
                }
                DataTable inputTable = DataContext as DataTable;
                // The stt and tk values are read again from header row 0 and compared with the
                // snapshots from Form_Loaded. For example, if stt was 5 at load and is still 5,
                // ValidStt is not called.
                decimal nstt = (decimal)inputTable.Rows[0]["stt"];
                string ntk = inputTable.Rows[0]["tk"].ToString().Trim();
                //replacement for the unique constraint
                if (nstt != this._oldStt && !Provider.ValidStt((decimal)(DataContext as DataTable).Rows[0]["stt"]))
                {
                    ExMessageBox.Show(785, StartupBase.SysObj, "Stt đã có!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                // ValidTk receives both tk and ma_vv_me, so uniqueness is judged on the pair. The
                // check runs only when tk changed.
                if (ntk != this._oldTk && !Provider.ValidTk((DataContext as DataTable).Rows[0]["tk"].ToString().Trim(),
                                                            (DataContext as DataTable).Rows[0]["ma_vv_me"].ToString().
                                                                Trim()))
                {
                    ExMessageBox.Show(790, StartupBase.SysObj, "Bút toán này đã có!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                // Check detail
                if (!GrdCt.Records.Any(x => ((x as DataRecord).Cells["tk"].Value.ToString().Trim() != "")))
                {
                    ExMessageBox.Show(888, StartupBase.SysObj, "Chưa nhập chi tiết!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // When no row has a tk, the first row with a blank tk is activated in edit
                    // mode on its tk cell, after the message closes.
                    var r = GrdCt.Records.FirstOrDefault(x => ((x as DataRecord).Cells["tk"].Value.ToString().Trim() == ""));
                    if (r != null)
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Select Frist record error
                            GrdCt.ActiveRecord = r;
                            // Select Frist cell on record error
                            GrdCt.ActiveCell = ((r as DataRecord).Cells["tk"]);
                            // Edit mode for Frist cell error
                            GrdCt.ExecuteCommand(DataPresenterCommands.StartEditMode);
                        }), System.Windows.Threading.DispatcherPriority.Background);
                    return false;
                }
                bool valid = true;
                // Every record is compared with every other, and the first duplicate stops the
                // loop with a single message.
                foreach (var item in GrdCt.Records)
                    if (!ValidCtRerord(item as DataRecord))
                    {
                        ExMessageBox.Show(795, StartupBase.SysObj, "Phần chi tiết khai báo trùng!", "",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        valid = false;
                        break;
                    }
                return valid;
            }
        }
        private bool ValidCtRerord(DataRecord rec)
        {
            // A record that is not a DataRecord counts as valid.
            if (rec == null) return true;
            Debug.WriteLine(rec.Index, "Index");
            foreach (DataRecord item in GrdCt.Records)
            {
                // The record is not compared with itself, which is checked by reference.
                if (item == rec)
                    // meaning itself
                    continue;
                // Two rows are duplicates when tk, ma_vv, ma_bpht, ma_phi and ma_px all match
                // after trimming. For example, two rows with tk "111" whose other four fields are
                // blank are duplicates. Rows with blank tk are compared the same way.
                if (item.Cells["tk"].Value.ToString().Trim() == rec.Cells["tk"].Value.ToString().Trim() &&
                    item.Cells["ma_vv"].Value.ToString().Trim() == rec.Cells["ma_vv"].Value.ToString().Trim() &&
                    item.Cells["ma_bpht"].Value.ToString().Trim() == rec.Cells["ma_bpht"].Value.ToString().Trim() &&
                    item.Cells["ma_phi"].Value.ToString().Trim() == rec.Cells["ma_phi"].Value.ToString().Trim() &&
                    item.Cells["ma_px"].Value.ToString().Trim() == rec.Cells["ma_px"].Value.ToString().Trim())
                    return false;
            }
            return true;
        }
        public string Stt_rec { get; set; }
        /// <summary>
        /// Static, so the value is shared by every instance of this form and must be set before the
        /// form is used.
        /// </summary>
        public static bool IsReadOnly { get; set; }
        private void txtMa_vv_me_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A blank code clears the name label. Otherwise the label shows ten_vv or ten_vv2 by
            // language, and it stays unchanged when the lookup found no row.
            if (string.IsNullOrEmpty(txtMa_vv_me.Text.Trim()))
            {
                lblTen_vv_me.Text = "";
            }
            else
            {
                if (txtMa_vv_me.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
                        lblTen_vv_me.Text = txtMa_vv_me.RowResult["ten_vv"].ToString();
                    else lblTen_vv_me.Text = txtMa_vv_me.RowResult["ten_vv2"].ToString(); 
                }
    
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
            }), System.Windows.Threading.DispatcherPriority.Background); 
        }

        private void txtTk_co_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The same label rule as Form_Loaded, applied when the credit account loses focus; a
            // blank code clears the label.
            if (string.IsNullOrEmpty(txtTk.Text.Trim()))
            {
                lblTen_tk.Text = "";
            }
            else
            {
                if (txtTk.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
                        lblTen_tk.Text = txtTk.RowResult["ten_tk"].ToString();
                    else lblTen_tk.Text = txtTk.RowResult["ten_tk2"].ToString(); 
                }
            }
        }
        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            var ctl = sender as AutoCompleteTextBox;
            // Assumes the sender is the AutoCompleteTextBox. No lookup match clears the unit name,
            // and errors while reading the name columns go only to debug output.
            if (ctl.RowResult == null)
            {
                txtTen_dvcs.Text = "";
            }
            else
            {
                try
                {
                    if (ctl.RowResult != null)
                    {
                        if (StartupBase.M_LAN == "V")
                            txtTen_dvcs.Text = ctl.RowResult["ten_dvcs"].ToString();
                        else txtTen_dvcs.Text = ctl.RowResult["ten_dvcs2"].ToString(); 
                    }
                }
                catch (System.Exception ee)
                {
                    System.Diagnostics.Debug.WriteLine(ee.Message);
                }
            }
        }
    }
}

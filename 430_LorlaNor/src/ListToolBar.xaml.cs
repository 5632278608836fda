/*
 * Toolbar control for a browse screen that turns button clicks into events raised to the host or
 * into built-in actions. The host sets FrmBrowse and StyleFrmBrowse and subscribes to the Cm_*
 * events before the control loads. On Loaded, buttons whose event has no subscriber are collapsed
 * and FrmBrowse is cast to the type that StyleFrmBrowse selects. Every Button click inside the
 * control reaches one handler that picks the action by button name. Edit, delete, change code,
 * history and set value use the frame field, which only style 1 fills, for record checks and
 * fallback behavior. NumberRecord turns the record-dependent buttons on and off.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using LorlaNor.SM.FormBrowse;
using LorlaNor.SM.FormBrowse2;
using LorlaNor.SM.FrameBrowse;
using Infragistics.Windows.Controls;
using SmDefine; 
using JalroTra;

namespace LorlaNor
{
    /// <summary>
    /// Interaction logic for ListToolBar.xaml
    /// </summary>
    public partial class ListToolBar
    {

        #region ----- REGION DECLARATION -----

        /// <summary>
        /// FrmBrowse is the host screen and StyleFrmBrowse picks how it is cast: 1 for FrameBrowse,
        /// 2 for FormBrowse, 3 for FormBrowse2. Both are read only in the Loaded handler.
        /// </summary>
        public object FrmBrowse; public int StyleFrmBrowse;
        /// <summary>
        /// Only the field matching StyleFrmBrowse is filled on Loaded, and the others stay null;
        /// the `as` cast also leaves it null when FrmBrowse is of another type.
        /// </summary>
        public FrameBrowse frame; public FormBrowse form; public FormBrowse2 form2;
        public delegate void Execute();

        #endregion

        #region ----- REGION NUMBER RECORD  ---

        /// <summary>
        /// The default is -1, and the callback runs only when the value changes, so the buttons
        /// keep their XAML state until a host sets a different count.
        /// </summary>
        public static readonly DependencyProperty NumberRecordProperty = System.Windows.DependencyProperty.Register("NumberRecord", typeof(int), typeof(ListToolBar), new PropertyMetadata(-1, OnNumberRecordPropertyChanged));

        public int NumberRecord { get { return (int)GetValue(NumberRecordProperty); } set { SetValue(NumberRecordProperty, value); } }

        private static void OnNumberRecordPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var control = (ListToolBar)dependencyObject;
            // Any positive count enables the record buttons; 0 or a negative count disables them.
            // For example, 3 enables them and 0 disables them.
            if (control.NumberRecord > 0)
            {
                (control.FindName("btnEdit") as Button).IsEnabled = true;
                (control.FindName("btnDelete") as Button).IsEnabled = true;
                (control.FindName("btnCopy") as Button).IsEnabled = true;
                (control.FindName("btnView") as Button).IsEnabled = true;
                (control.FindName("btnChange") as Button).IsEnabled = true;
                (control.FindName("btnPrint") as Button).IsEnabled = true;
                (control.FindName("btnSetvalue") as Button).IsEnabled = true;
            }
            else
            {
                (control.FindName("btnEdit") as Button).IsEnabled = false;
                (control.FindName("btnDelete") as Button).IsEnabled = false;
                (control.FindName("btnCopy") as Button).IsEnabled = false;
                (control.FindName("btnView") as Button).IsEnabled = false;
                (control.FindName("btnChange") as Button).IsEnabled = false;
                (control.FindName("btnPrint") as Button).IsEnabled = false;
                (control.FindName("btnSetvalue") as Button).IsEnabled = false;
            }
        }

        #endregion

        #region ------- REGION EVENT ----------
        /// <summary>
        /// Each event is checked for null before it is raised. A handler must be attached before
        /// Loaded, or the matching button is collapsed.
        /// </summary>
        public event Execute Cm_Xem;
        public event Execute Cm_Moi;
        public event Execute Cm_Sua;
        public event Execute Cm_Xoa;
        public event Execute Cm_In;
        public event Execute Cm_Copy;
        public event Execute Cm_DoiMa;
        public event Execute Cm_History;
        public event Execute Cm_SetValue;
        #endregion

        #region ------ REGION FUNCTION ---------

        public ListToolBar()
        {
            InitializeComponent();

            // Registering on the control itself catches the bubbling Click of every nested Button,
            // so a single handler serves the whole toolbar.
            this.AddHandler(Button.ClickEvent, new RoutedEventHandler(ToolBarButton_Click));
            this.Loaded += (ListToolBar_Loaded);
        }
        /// <summary>
        /// Runs on each Loaded. Visibility is set from the subscriptions present at that moment,
        /// and later subscriptions do not show a collapsed button again.
        /// </summary>
        void ListToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            (this.FindName("btnGetChrErr") as Button).Visibility = System.Windows.Visibility.Collapsed;
            if (Cm_Moi == null) (this.FindName("btnNew") as Button).Visibility = System.Windows.Visibility.Collapsed;
            if (Cm_Sua == null) (this.FindName("btnEdit") as Button).Visibility = System.Windows.Visibility.Collapsed;
            if (Cm_Xoa == null) (this.FindName("btnDelete") as Button).Visibility = System.Windows.Visibility.Collapsed;
            if (Cm_In == null) (this.FindName("btnPrint") as Button).Visibility = System.Windows.Visibility.Collapsed;

            if (Cm_Copy == null) (this.FindName("btnCopy") as Button).Visibility = System.Windows.Visibility.Collapsed;
            if (Cm_DoiMa == null) (this.FindName("btnChange") as Button).Visibility = System.Windows.Visibility.Collapsed;
            if (Cm_History == null) (this.FindName("btnHistory") as Button).Visibility = System.Windows.Visibility.Collapsed;

            // Only style 1 shows the btnGetChrErr button that was collapsed above, and every other
            // style collapses btnSetting.
            if (StyleFrmBrowse == 1)
            {
                frame = FrmBrowse as FrameBrowse;
                (this.FindName("btnGetChrErr") as Button).Visibility = System.Windows.Visibility.Visible;
            }
            else if (StyleFrmBrowse == 2)
            {
                form = FrmBrowse as FormBrowse;
                (this.btnSetting as Button).Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (StyleFrmBrowse == 3)
            {
                form2 = FrmBrowse as FormBrowse2;
                (this.btnSetting as Button).Visibility = System.Windows.Visibility.Collapsed;
            }
            else { (this.btnSetting as Button).Visibility = System.Windows.Visibility.Collapsed; }
        }
        void ToolBarButton_Click(Object sender, RoutedEventArgs e)
        {
            // OriginalSource is the element that raised Click; a source that is not a Button is
            // ignored.
            var button = e.OriginalSource as Button;
            if (button == null) return;
            // An exception from a subscriber or from a built-in action is passed to
            // ErrorLog.CatchMessage rather than leaving the click handler.
            try
            {
                switch (button.Name)
                {
                    case "btnNew":
                        if (Cm_Moi != null) Cm_Moi();
                        break;
                    case "btnEdit":
                        int irecord = 0;
                        if (StyleFrmBrowse == 1)
                        {
                            // In style 1, Edit does nothing without an active record.
                            if (frame.ActiveRecord == null) return;
                            irecord = frame.frmBrw.GrdBrowse.ActiveRecord.Index;
                        }
                        if (Cm_Sua != null)
                        {
                            // For a frame, Edit first asks CheckExistsdm whether the active row
                            // still exists. A result of 0 shows a message, reloads the grid and
                            // skips Cm_Sua.
                            if (frame != null)
                                if (frame.CheckExistsdm(((frame.frmBrw.GrdBrowse.ActiveRecord as DataRecord).DataItem as System.Data.DataRowView).Row) == 0)
                                {
                                    ExMessageBox.Show(-470, "Mã không tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    frame.frmBrw.ReloadData();
                                    break;
                                }
                            Cm_Sua();
                        }
                        break;
                    case "btnDelete":
                        // Delete runs the same existence check only when the frame has an active
                        // record; with no active record it goes straight to Cm_Xoa.
                        if (frame != null)
                            if (frame.ActiveRecord!=null && frame.CheckExistsdm(((frame.frmBrw.GrdBrowse.ActiveRecord as DataRecord).DataItem as System.Data.DataRowView).Row) == 0)
                            {
                                ExMessageBox.Show(-475, "Mã không tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                frame.frmBrw.ReloadData();
                                break;
                            }
                        if (Cm_Xoa != null) Cm_Xoa();
                        break;
                    case "btnPrint":
                        if (Cm_In != null) Cm_In();
                        break;
                    case "btnCopy":
                        // In style 1, Copy needs an active record of type DataRecord, not a group
                        // or other non-data row.
                        if (StyleFrmBrowse == 1)
                            if (frame.frmBrw.GrdBrowse.ActiveRecord == null || frame.frmBrw.GrdBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
                        if (Cm_Copy != null) Cm_Copy();
                        break;
                    case "btnView":
                        if (StyleFrmBrowse == 1)
                            if (frame.frmBrw.GrdBrowse.ActiveRecord == null || frame.frmBrw.GrdBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
                        // View raises no event; it sends an F2 keystroke through WinAPISenkey,
                        // after the same active-record check as Copy.
                        WinAPISenkey.SenKey(ModifierKeys.None, Key.F2);
                        break;
                    case "btnChange":
                        Action action = null; int irecord2 = 0;
                        if (StyleFrmBrowse == 1)
                        {
                            if (frame.frmBrw.GrdBrowse.ActiveRecord == null || frame.frmBrw.GrdBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
                            // The index of the active record is saved before Cm_DoiMa so the
                            // selection can be restored afterwards.
                            irecord2 = frame.frmBrw.GrdBrowse.ActiveRecord.Index;
                        }
                        if (Cm_DoiMa != null) Cm_DoiMa();
                        if (StyleFrmBrowse == 1)
                        {
                            // The restore is queued at Background priority, so it runs after
                            // higher-priority dispatcher work. For example, with index 5 saved, a
                            // grid that now holds 8 records selects record 5, one with 3 selects
                            // record 0, and an empty grid keeps its selection unchanged.
                            frame.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, action =
                               delegate()
                               {
                                   if (frame.frmBrw.GrdBrowse.Records.Count > irecord2)
                                       frame.frmBrw.GrdBrowse.ActiveRecord = frame.frmBrw.GrdBrowse.Records[irecord2];
                                   else if (frame.frmBrw.GrdBrowse.Records.Count > 0) frame.frmBrw.GrdBrowse.ActiveRecord = frame.frmBrw.GrdBrowse.Records[0];
                               });
                        }
                        break;
                    case "btnExport":
                 
                        // Export and the next button also work by sending key combinations, Ctrl+S
                        // and Ctrl+G.
                        WinAPISenkey.SenKey(ModifierKeys.Control, Key.S);
                        break;
                    case "btnGetChrErr":

                        WinAPISenkey.SenKey(ModifierKeys.Control, Key.G);
                        break;
                    case "btnSetting":
                        // Configuration runs only for a frame whose Listinfo is set. With no
                        // frame, or a null Listinfo, the button does nothing.
                        bool isdefault= frame!=null ? frame.Listinfo == null : true;
                        if (!isdefault) //khong phai thiet lap mac dinh
                        {
                            StartupBase.SysObj.SynchroFile(".", "SMDM.exe");
                            StartupBase.SysObj.SynchroFile(@".\Lang\Message", "SMDM.xml");
                            var rowdmdm = StartupBase.SysObj.GetDmdmInfo("dmdm").Rows[0];
                            // The module named by column f3 of the first dmdm row is called with
                            // ActionTask.Config and the list's id and ma_dm, trimmed and joined by
                            // a semicolon. For example, id "A " and ma_dm "B" give "A;B". An empty
                            // dmdm table makes Rows[0] throw, and the outer catch logs it.
                            SysFunc.CallModule(rowdmdm["f3"].ToString(), new object[] { StartupBase.SysObj, ActionTask.Config, frame.Listinfo["id"].ToString().Trim() + ";" + frame.Listinfo["ma_dm"].ToString().Trim() });
                        }
                        break;
                    case "btnFeedBack":
                        BrowseHelper.CallFeedback();
                        break;
                    case "btnSetvalue":
                        // A Cm_SetValue subscriber replaces the built-in path below. That path
                        // writes one new value into a chosen field of every table row matched by
                        // the grid's filters, then refreshes the grid.
                        if (Cm_SetValue != null) Cm_SetValue();
                        else
                        {
                            try
                            {
                                var frmBrw = frame.frmBrw;
                                // The built-in path needs a non-empty CanUpdateValueFields list
                                // and an active cell; otherwise it returns without showing the
                                // dialog.
                                if (frmBrw.CanUpdateValueFields == null || frmBrw.CanUpdateValueFields.Length == 0) return;
                                if (frmBrw.oBrowse.ActiveCell == null) return;
                                var cell = frmBrw.oBrowse.ActiveCell;
                                string label = cell.Field.Label.ToString();
                                string oldvalue = "";
                                var fields = frmBrw.oBrowse.FieldLayouts[0].Fields;
                                // The dialog is pre-filled with the cell's current value only when
                                // the cell's field is one of the updatable fields.
                                if (frame.frmBrw.CanUpdateValueFields.Any(x => x == cell.Field.Name)) oldvalue = cell.Value.ToString();
                                var frmSetValue = new FrmSetValue(StartupBase.SysObj, label, oldvalue);
                                frmSetValue.cbField.ItemsProvider = new ComboBoxItemsProvider();
                                foreach (string field in frame.frmBrw.CanUpdateValueFields)
                                {
                                    // Each updatable field is listed with its grid label when the
                                    // first field layout has it, otherwise with its raw name.
                                    if (fields.Any(x => x.Name == field))
                                        frmSetValue.cbField.ItemsProvider.Items.Add(new ComboBoxDataItem(field, fields[field].Label.ToString()));
                                    else frmSetValue.cbField.ItemsProvider.Items.Add(new ComboBoxDataItem(field, field));
                                }
                                frmSetValue.cbField.ValuePath = "Value";
                                // The active cell's field is preselected when it is updatable;
                                // otherwise the first list entry is selected.
                                if (frame.frmBrw.CanUpdateValueFields.Any(x => x == cell.Field.Name)) frmSetValue.cbField.Value = cell.Field.Name;
                                else frmSetValue.cbField.SelectedIndex = 0;
                                bool? result = frmSetValue.ShowDialog();
                                // Cancelling the dialog, or leaving the field empty, returns
                                // before anything is written.
                                if (result != true) return;
                                if (frmSetValue.cbField.Value == null || frmSetValue.cbField.Value.ToString().Trim() == "") return;
                                string tablename = frame.Listinfo["table_name"].ToString().Trim();
                                string keyfield = frame.Listinfo["key"].ToString().Trim();
                                string fieldname = frmSetValue.cbField.Value.ToString();
                                string filter = frame.frmBrw.GetCurrentFilter();
                                // The WHERE clause joins the screen's default filter and the
                                // grid's current filter with AND, so the update reaches the rows
                                // that match both.
                                filter = frame.frmBrw.defaultfilter + " AND " + filter;
                                // Table and field names are wrapped in brackets with any "]"
                                // doubled, and the new value is sent as an NVarChar parameter.
                                var cmd = new SqlCommand(string.Format("UPDATE [{0}] SET [{1}] = @Value WHERE {2} ", tablename.Replace("]", "]]"), fieldname.Replace("]", "]]"), filter));
                                cmd.Parameters.Add("@Value", SqlDbType.NVarChar).Value = frmSetValue.txtNewValue.Text;
                                string sqlstring = StartupBase.SysObj.SqlString(cmd);
                                Sql.ExcuteNonQuery(cmd);
                                // If the grid filters on the changed field, its filter is rebuilt
                                // from the first condition's operator and the new value, so the
                                // updated rows stay visible. For example, a filter of = "X" on a
                                // field set to "Y" becomes = "Y", and any further conditions are
                                // dropped.
                                var recordfilter = frame.frmBrw.oBrowse.FieldLayouts[0].RecordFilters[fieldname];
                                if (recordfilter.Conditions.Count > 0)
                                {
                                    var condition = recordfilter.Conditions[0] as ComparisonCondition;
                                    recordfilter.Conditions.Clear();
                                    recordfilter.Conditions.Add(new ComparisonCondition(condition.Operator, frmSetValue.txtNewValue.Text));
                                }
                                // Calling timer_Tick directly performs the grid's refresh without
                                // waiting for its timer.
                                frame.frmBrw.timer_Tick(null, null);
                            }
                            catch (Exception ex)
                            {
                                // Errors from the set-value path are logged here, and the switch
                                // then ends normally.
                                SmErrorLib.ErrorLog.CatchMessage(ex);
                            }
                        }
                        break;
                    case"btnCalculator":
                        Process.Start("calc.exe");
                        break;
                    case "btnHistory":
                        if (Cm_History != null) Cm_History();
                        else BrowseHelper.ShowHistory(frame);
                        break;
                    case "btnHelp":
                        // Help sends an F1 keystroke rather than raising an event.
                        WinAPISenkey.SenKey(ModifierKeys.None, Key.F1);
                        break;
                }
            }
            catch (Exception er)
            {
                SmErrorLib.ErrorLog.CatchMessage(er);
            }           
        }

        #endregion

        #region ---- REGION 'IsInEditMode' ------

        /// <summary>
        /// Dependency properties with defaults of 0.3 and false and no change callbacks; nothing in
        /// this class reads them.
        /// </summary>
        public double DisableOpacity { get { return (double)GetValue(DisableOpacityProperty); } set { SetValue(DisableOpacityProperty, value); } }
        public static readonly DependencyProperty DisableOpacityProperty =DependencyProperty.Register("DisableOpacity", typeof(double), typeof(ListToolBar), new UIPropertyMetadata(0.3)); 


        public bool IsInEditMode { get { return (bool)GetValue(IsInEditModeProperty); } set { SetValue(IsInEditModeProperty, value); } }
        public static readonly DependencyProperty IsInEditModeProperty =DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(ListToolBar), new UIPropertyMetadata(false)); 


        #endregion

    }
}

/*
 * Wraps a browse window (FrmBrowse1) whose XamDataGrid lists the rows of a DataView, and turns
 * keys, clicks and toolbar availability into events the caller subscribes to. The constructor that
 * takes a view builds the grid's field layout from the browse-field string and hooks grid KeyUp;
 * the parameterless one leaves that to the public InitFormBrowse. When the window loads, toolbar
 * buttons are shown only for subscribed events, the view is bound, input handlers are attached and
 * FormBrowse_Loaded is raised, so subscribers must attach before Show or ShowDialog. Window key
 * down handles Esc, function keys and Ctrl shortcuts, while grid KeyUp raises function keys or
 * hands every key to KeyUp_All. The remaining methods add summary rows, computed either by the
 * grid or in advance as fixed text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SysLib;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Microsoft.Win32;
using LorlaNor.SM.SMFormBrowse1;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Documents;
using System.Threading;
using System.Windows.Threading;
using System.Data;

namespace LorlaNor.SM.FormBrowse1
{
    public class FormBrowse1
    {
        /// <summary>
        /// Declared with EventArgs, but GrdBrowse_KeyUp passes the grid's KeyEventArgs, so a
        /// handler can cast e to read the key.
        /// </summary>
        public delegate void GridKeyUp_All(object sender, System.EventArgs e);
        public event GridKeyUp_All KeyUp_All;
        public delegate void Form_Loaded(object sender, System.EventArgs e);
        /// <summary>
        /// Raised near the end of frmBrw_Loaded, after binding and input wiring, with a new
        /// RoutedEventArgs rather than the window's own.
        /// </summary>
        public event Form_Loaded FormBrowse_Loaded;

        /// <summary>
        /// Raised only from window key down; grid KeyUp has no Escape case.
        /// </summary>
        public delegate void GridKeyUp_Esc(object sender, System.EventArgs e);
        public event GridKeyUp_Esc Esc;

        /// <summary>
        /// F1 to F12 can be raised from both window key down and grid KeyUp. Whether F2, F3, F4,
        /// F5, F7, F8 or F11 has a subscriber at load time also decides whether its toolbar button
        /// is visible.
        /// </summary>
        public delegate void GridKeyUp_F1(object sender, System.EventArgs e);
        public event GridKeyUp_F1 F1;

        public delegate void GridKeyUp_F2(object sender, System.EventArgs e);
        public event GridKeyUp_F2 F2;

        public delegate void GridKeyUp_F3(object sender, System.EventArgs e);
        public event GridKeyUp_F3 F3;

        public delegate void GridKeyUp_F4(object sender, System.EventArgs e);
        public event GridKeyUp_F4 F4;

        public delegate void GridKeyUp_F5(object sender, System.EventArgs e);
        public event GridKeyUp_F5 F5;

        public delegate void GridKeyUp_F6(object sender, System.EventArgs e);
        public event GridKeyUp_F6 F6;

        public delegate void GridKeyUp_F7(object sender, System.EventArgs e);
        public event GridKeyUp_F7 F7;

        public delegate void GridKeyUp_F8(object sender, System.EventArgs e);
        public event GridKeyUp_F8 F8;

        public delegate void GridKeyUp_F9(object sender, System.EventArgs e);
        public event GridKeyUp_F9 F9;

        public delegate void GridKeyUp_F10(object sender, System.EventArgs e);
        public event GridKeyUp_F10 F10;

        public delegate void GridKeyUp_F11(object sender, System.EventArgs e);
        public event GridKeyUp_F11 F11;

        public delegate void GridKeyUp_F12(object sender, System.EventArgs e);
        public event GridKeyUp_F12 F12;

        /// <summary>
        /// Raised on Ctrl+F4 key down, and takes precedence over F4 for that combination when both
        /// have subscribers.
        /// </summary>
        public delegate void GridKeyUp_Ctrl_F4(object sender, System.EventArgs e);
        public event GridKeyUp_Ctrl_F4 Ctrl_F4;

        /// <summary>
        /// Bound to the grid only when the window loads, so replacing it before then changes what
        /// is shown.
        /// </summary>
        public DataView ObrowseView;

        /// <summary>
        /// Returns null both when nothing is active and when the active record is not a data
        /// record, for example a group-by row, so callers get either a data row or null.
        /// </summary>
        public DataRecord ActiveRecord
        {
            get
            {
                if (frmBrw.GrdBrowse.ActiveRecord == null)
                    return null;
                else if (frmBrw.GrdBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                    return null;
                else
                    return frmBrw.GrdBrowse.ActiveRecord as DataRecord;
            }
        }

        public XamDataGrid DataGrid
        {
            get { return frmBrw.GrdBrowse; }
        }

        /// <summary>
        /// Holds the browse-field string that drives the field layout, the summary field list and
        /// the clipboard text.
        /// </summary>
        protected string _fields { get; set; }

        public string BrowseFields
        {
            get { return _fields; }
            set { _fields = value; }
        }

        /// <summary>
        /// Created as a field initializer, so the window exists before either constructor body
        /// runs.
        /// </summary>
        public FrmBrowse1 frmBrw = new FrmBrowse1();

        /// <summary>
        /// Checked only by the single-click drill-down path; double-click drill-down does not read
        /// it.
        /// </summary>
        public bool AllowModifyVoucher = true;

        /// <summary>
        /// Attaches only the Loaded handler; the caller must set ObrowseView and BrowseFields and
        /// call InitFormBrowse() so the grid gets its layout and KeyUp handler.
        /// </summary>
        public FormBrowse1()
        {
            frmBrw.Loaded += new RoutedEventHandler(frmBrw_Loaded);
        }

        public FormBrowse1(DataView dv, string strBrowse) : this(JalroTra.StartupBase.SysObj, dv, strBrowse) { }

        /// <summary>
        /// dv must be non-null, because InitFormBrowse reads dv.Table.
        /// </summary>
        public FormBrowse1(SysObject SysObj, DataView dv, string strBrowse)
        {
            ObrowseView = dv;
            BrowseFields = strBrowse;
            InitFormBrowse(ref frmBrw, dv, strBrowse);
            frmBrw.Loaded += new RoutedEventHandler(frmBrw_Loaded);

        }

        #region Event luc load form

        /// <summary>
        /// Runs once the window is loaded, so every event subscription made before Show or
        /// ShowDialog is visible here.
        /// </summary>
        void frmBrw_Loaded(object sender, RoutedEventArgs e)
        {
            // Load cac ham khi doi voi drill down
            BrowseHelper.LoadedBrowse(this.frmBrw.oBrowse);

            // Each button is collapsed when its event has no subscriber, so the toolbar offers
            // only actions that will do something; the Edit button is looked up in ListToolBar,
            // the others in ToolBar.
            Button btnEdit = frmBrw.ListToolBar.FindName("btnEdit") as Button;
            if (btnEdit != null)
                btnEdit.Visibility = this.F3 == null ? Visibility.Collapsed : Visibility.Visible;

            Button btnNew = frmBrw.ToolBar.FindName("btnNew") as Button;
            if (btnNew != null)
                btnNew.Visibility = this.F4 == null ? Visibility.Collapsed : Visibility.Visible;

            Button btnView = frmBrw.ToolBar.FindName("btnView") as Button;
            if (btnView != null)
                btnView.Visibility = this.F2 == null ? Visibility.Collapsed : Visibility.Visible;


            Button btnCopy = frmBrw.ToolBar.FindName("btnCopy") as Button;
            if (btnCopy != null)
                btnCopy.Visibility = this.F5 == null ? Visibility.Collapsed : Visibility.Visible;

            Button btnPrint = frmBrw.ToolBar.FindName("btnPrint") as Button;
            if (btnPrint != null)
                btnPrint.Visibility = this.F7 == null ? Visibility.Collapsed : Visibility.Visible;

            Button btnDelete = frmBrw.ToolBar.FindName("btnDelete") as Button;
            if (btnDelete != null)
                btnDelete.Visibility = this.F8 == null ? Visibility.Collapsed : Visibility.Visible;



            Button btnOption = frmBrw.ToolBar.FindName("btnOption") as Button;
            if (btnOption != null)
                btnOption.Visibility = this.F11 == null ? Visibility.Collapsed : Visibility.Visible;

            // ------------------------------------------------------------------------------------
            frmBrw.GrdBrowse.DataSource = ObrowseView;
            
            // Selecting the first record and focusing are queued at Background priority so they
            // run after the grid has built its records; an empty view skips this.
            if (this.DataGrid.Records.Count > 0)
            this.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    this.frmBrw.GrdBrowse.ActiveRecord = this.DataGrid.Records[0] as DataRecord;         
                    this.frmBrw.GrdBrowse.Focus();
                }));

            // Input handlers are attached here rather than in the constructor, so they exist only
            // after the window has loaded.
            frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
            frmBrw.GrdBrowse.MouseDoubleClick += new MouseButtonEventHandler(GrdBrowse_MouseDoubleClick);
            frmBrw.GrdBrowse.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(GrdBrowse_PreviewMouseLeftButtonDown);
            this.frmBrw.UpdateLayout();

            if (this.FormBrowse_Loaded != null)
            {
                RoutedEventArgs e1 = new RoutedEventArgs();
                this.FormBrowse_Loaded.Invoke(sender, e1);
            }

            // Columns can be reordered only within their logical row.
            this.DataGrid.FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.WithinLogicalRow;
            this.DataGrid.FieldSettings.AllowFixing = AllowFieldFixing.No;
            // Column pinning stays off unless some field in the first layout shows its fix button;
            // the first such field enables pinning to the near side for the whole grid.
            for (int i = 0; i < this.frmBrw.GrdBrowse.FieldLayouts[0].Fields.Count; i++)
            {
                if (this.frmBrw.GrdBrowse.FieldLayouts[0].Fields[i].FixedButtonVisibility == Visibility.Visible)
                {
                    this.DataGrid.FieldSettings.AllowFixing = AllowFieldFixing.Near;
                    break;
                }
            }

            // Builds the grid's sum fields from BrowseFields after FormBrowse_Loaded subscribers
            // have run.
            SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, frmBrw.GrdBrowse, this.BrowseFields);
            
            // Queued at Background priority so the language switch runs after the rest of loading.
            this.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { this.frmBrw.ChangeLanguage(); }));
        }

        /// <summary>
        /// Single-click drill-down, used when DrillDownType is "1"; GrdBrowse_MouseDoubleClick
        /// covers every other value, so one click style is active at a time.
        /// </summary>
        private void GrdBrowse_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The second press of a double click is ignored here, so it cannot drill down a
                // second time.
                if (e.ClickCount > 1)
                    return;

                if (!AllowModifyVoucher)
                    return; 
                
                if (BrowseHelper.DrillDownType != "1")
                    return;

                // Drill-down happens only when the clicked element's type is one that BrowseHelper
                // accepts, so clicks on other parts of the grid do nothing.
                if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType()))
                    return;
                
                BrowseHelper.DrillDown(this.frmBrw.oBrowse);
            }
            catch (Exception ex) 
            {
                // Any exception is logged rather than passed on to the input pipeline.
                SmErrorLib.ErrorLog.CatchMessage(ex);

            }

        }
     

        /// <summary>
        /// Rebuilds the sum fields with the current BrowseFields, for use after the data or the
        /// field list changes.
        /// </summary>
        public void UpdateSumaryFields()
        {
            SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, this.frmBrw.GrdBrowse, this.BrowseFields);
        }    
        
        /// <summary>
        /// Double-click drill-down for every DrillDownType except "1", which the single-click
        /// handler owns.
        /// </summary>
        private void GrdBrowse_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (BrowseHelper.DrillDownType == "1")
                return;

            if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType()))
                return;
                       
            BrowseHelper.DrillDown(this.frmBrw.oBrowse);    

       
        }

        #endregion

        #region Su kien phim tat

        /// <summary>
        /// Runs at window level before the focused control sees the key; e.Handled is never set, so
        /// the grid still receives every key.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            EventArgs e1 = new EventArgs();
            switch (e.Key)
            {
                case Key.Escape:
                    if (this.Esc != null)
                        this.Esc.Invoke(this, e1);
                    break;
                case Key.F1:
                    if (this.F1 != null)
                        this.F1.Invoke(this, e1);
                    break;
                case Key.F2:
                    if (this.F2 != null)
                        this.F2.Invoke(this, e1);
                    break;
                case Key.F3:
                    if (this.F3 != null)
                        this.F3.Invoke(this, e1);
                    break;
                case Key.F4:
                    // On key down F4 fires only with Ctrl held (Ctrl+F4). The KeyUp path raises F4
                    // for a plain F4, and Ctrl+N below also raises F4.
                    // Ctrl+F4 (copy) goes to Ctrl_F4 when someone listens to it.
                    if (this.Ctrl_F4 != null && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                        this.Ctrl_F4.Invoke(this, e1);
                    else if (this.F4 != null && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                        this.F4.Invoke(this, e1);
                    break;
                case Key.F5:
                    if (this.F5 != null)
                        this.F5.Invoke(this, e1);
                    break;
                case Key.F6:
                    if (this.F6 != null)
                        this.F6.Invoke(this, e1);
                    break;
                case Key.F7:
                    if (this.F7 != null)
                        this.F7.Invoke(this, e1);
                    break;
                case Key.F8:
                    if (this.F8 != null)
                        this.F8.Invoke(this, e1);
                    break;
                case Key.F9:
                    if (this.F9 != null)
                        this.F9.Invoke(this, e1);
                    break;
                case Key.F10:
                    if (this.F10 != null)
                        this.F10.Invoke(this, e1);
                    break;
                case Key.F11:
                    if (this.F11 != null)                    
                        this.F11.Invoke(this, e1);
                    break;
                case Key.F12:
                    if (this.F12 != null)
                        this.F12.Invoke(this, e1);
                    break;
                default:
                    break;
            }

            // Ctrl+P raises the print event F7, but only with the left Ctrl key.
            if (e.Key == Key.P && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if (this.F7 != null)
                    this.F7.Invoke(this, e1);
            }

            // Ctrl+N raises F4 with either Ctrl key, the same event as a plain F4 key up in the
            // grid.
            if (e.Key == Key.N && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                if (this.F4 != null)
                    this.F4.Invoke(this, e1);
            }


            #region Xu ly phim tat xuat ra excel

            // Ctrl+S (left Ctrl only) and Ctrl+E (either Ctrl) both start the Excel export.
            if (e.Key == Key.S && Keyboard.IsKeyDown(Key.LeftCtrl))
                ExportToExcel();

            if (e.Key == Key.E && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                ExportToExcel(); 

            // Checks whether C is held instead of e.Key, so the copy runs on any key down while
            // Ctrl and C are pressed; Shift held blocks it. The clipboard text comes from the
            // visible grid and BrowseFields.
            if (Keyboard.IsKeyDown(Key.C) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                && (!Keyboard.IsKeyDown(Key.RightShift) && !Keyboard.IsKeyDown(Key.LeftShift)))
                    Clipboard.SetDataObject(SysFunc.GenerateStringBrowse(this.DataGrid, this.BrowseFields));


            #endregion
        }

        #endregion

        #region Hien thi

        /// <summary>
        /// BrowseHelper.ShowBrowse runs before the window opens, so its setup is in place before
        /// Loaded fires.
        /// </summary>
        public void ShowDialog()
        {
            BrowseHelper.ShowBrowse(this.frmBrw);
            frmBrw.ShowDialog();
        }

        public void Show()
        {
            BrowseHelper.ShowBrowse(this.frmBrw);
            frmBrw.Show(); 
        }

        /// <summary>
        /// Applies the current ObrowseView and BrowseFields; ObrowseView must be set first, because
        /// its Table is read.
        /// </summary>
        public void InitFormBrowse()
        {
            InitFormBrowse(ref frmBrw, this.ObrowseView, _fields);
        }

        #endregion      

        #region Component

        /// <summary>
        /// Takes the window's language from the current thread culture, adds a field layout built
        /// from strBrowse and the table's columns, places the window at the top-left corner and
        /// hooks grid KeyUp.
        /// </summary>
        private void InitFormBrowse(ref FrmBrowse1 oForm, DataView dt, string strBrowse)
        {
            oForm.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);

            FieldLayout field = SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, oForm.GrdBrowse, strBrowse, dt.Table);

            oForm.GrdBrowse.FieldLayouts.Add(field);

            oForm.Left = 0;
            oForm.Top = 0;
            oForm.GrdBrowse.KeyUp += new KeyEventHandler(GrdBrowse_KeyUp);
        }

        /// <summary>
        /// Grid key up; unlike window key down, plain F4 raises F4 here without Ctrl.
        /// </summary>
        void GrdBrowse_KeyUp(object sender, KeyEventArgs e)
        {
            // When any handler is attached to KeyUp_All, it gets the key and grid KeyUp never
            // raises the F1–F12 events.
            if (this.KeyUp_All != null)
            { this.KeyUp_All(this, e); return; }

            EventArgs ex = new EventArgs();
            switch (e.Key)
            {

                case Key.F1:
                    if (this.F1 != null)
                        this.F1.Invoke(this, ex);
                    break;
                case Key.F2:
                    if (this.F2 != null)
                        this.F2.Invoke(this, ex);
                    break;
                case Key.F3:
                    if (this.F3 != null)
                        this.F3.Invoke(this, ex);
                    break;
                case Key.F4:
                    if (this.F4 != null)
                        this.F4.Invoke(this, ex);
                    break;
                case Key.F5:
                    if (this.F5 != null)
                        this.F5.Invoke(this, ex);
                    break;
                case Key.F6:
                    if (this.F6 != null)
                        this.F6.Invoke(this, ex);
                    break;
                case Key.F7:
                    if (this.F7 != null)
                        this.F7.Invoke(this, ex);
                    break;
                case Key.F8:
                    if (this.F8 != null)
                        this.F8.Invoke(this, ex);
                    break;
                case Key.F9:
                    if (this.F9 != null)
                        this.F9.Invoke(this, ex);
                    break;
                case Key.F10:
                    if (this.F10 != null)
                        this.F10.Invoke(this, ex);
                    break;
                case Key.F11:
                    if (this.F11 != null)
                        this.F11.Invoke(this, ex);
                    break;
                case Key.F12:
                    if (this.F12 != null)
                        this.F12.Invoke(this, ex);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds a suggested file name from the window title and the date, offers Excel formats
        /// that fit the data size and exports oBrowse through GridViewExporter.
        /// </summary>
        private void ExportToExcel()
        {
            // Any non-null result from this call ends the export before a dialog is shown.
            object obj = Call.Method("WELTALOR.WELTALOR", "ExportPermission", null, new object[] { JalroTra.StartupBase.Menu_Id });

            if (obj != null)
                return;

            Microsoft.Win32.SaveFileDialog ofd = new Microsoft.Win32.SaveFileDialog();

            // Characters ':', '/', '"' and '.' in the title become '_'. With a short date pattern
            // of dd/MM/yyyy, the date suffix becomes day-month-year joined by hyphens, in
            // parentheses.
            string title = SysFunc.Cat_Dau(this.frmBrw.Title.Trim()).Replace(':', '_').Replace('/', '_');
            title = title.Replace('"', '_').Replace(".", "_");
            title += " (" + DateTime.Now.Date.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";
            ofd.FileName = title;
            // The .xls format holds at most 65,536 rows and 256 columns, so larger data offers
            // only .xlsx; exactly 65,536 rows still allows .xls.
            if ((this.frmBrw.oBrowse.DataSource as DataView).Count > 65536
                || (this.frmBrw.oBrowse.DataSource as DataView).Table.Columns.Count > 256)
                ofd.Filter = "Excel 2007|*.xlsx";
            else
                ofd.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";
            ofd.Title = "Save a file";

            // Clears the suggested name when name validation is turned off.
            if (!ofd.ValidateNames)
                ofd.FileName = "";

            if (ofd.ShowDialog() == true)
            {
                if (!string.IsNullOrEmpty(ofd.FileName))
                {
                    GridViewExporter gv = new GridViewExporter();
                    gv.Export(this.frmBrw.oBrowse, ofd.FileName, false, JalroTra.StartupBase.SysObj);
                }
            }

            // Whether the dialog was saved or cancelled, the first record is selected and focused
            // again, queued at Background priority.
            if (this.DataGrid.Records.Count > 0)
                this.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    this.frmBrw.GrdBrowse.ActiveRecord = this.DataGrid.Records[0] as DataRecord;
                    this.frmBrw.GrdBrowse.Focus();
                }));
        }

        #endregion

        /// <summary>
        /// Adds one summary per field to the first layout of oBrowse, all with the same format and
        /// calculator, so the grid computes each total itself.
        /// </summary>
        public void AddTotalSummary(string[] fieldNames, string stringFormat, SummaryCalculator kindSum)
        {
            for (int i = 0; i < fieldNames.Length; i++)
                this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new JalroTra.ExSummaryDefinition()
                {
                    SourceFieldName = fieldNames[i],
                    StringFormat = stringFormat,
                    Calculator = kindSum
                });
        }

        /// <summary>
        /// Computes each aggregate in advance over the grid's DataView and shows it as fixed text.
        /// filter holds one expression per field or one shared by all; any other length adds
        /// nothing. For example, fields {"A","B"} with filter {"X&gt;0"} compute both over rows
        /// where X&gt;0.
        /// </summary>
        public void AddTotalSummary(string[] fieldNames, string stringFormat, string[] filter, SummaryCalculator kindSum)
        {
            if (this.DataGrid.DataSource != null && (fieldNames.Length == filter.Length || filter.Length == 1))
            {
                DataView dv = this.DataGrid.DataSource as DataView;

                // ToTable copies only the rows the view currently exposes, so its RowFilter also
                // limits the totals.
                DataTable tb = dv.ToTable();

                string fieldName = string.Empty;

                for (int i = 0; i < fieldNames.Length; i++)
                {
                    fieldName = fieldNames[i];
                    string filtrt = string.Empty;
                    if (filter.Length == 1)
                        filtrt = filter[0];
                    else
                        filtrt = filter[i];

                    string sumString = string.Empty;

                    // Matches the calculator by name; any other name leaves sumString empty, so
                    // that field shows an empty summary.
                    switch (kindSum.Name)
                    {
                        case "Sum":
                            sumString = FormatComputed(tb.Compute("Sum(" + fieldName + ")", filtrt), stringFormat);
                            break;
                        case "Average":
                            sumString = FormatComputed(tb.Compute("Avg(" + fieldName + ")", filtrt), stringFormat);
                            break;
                        case "Count":
                            // Count is never DBNull, so it is converted directly; the others go
                            // through FormatComputed because they can be null.
                            sumString = Convert.ToDouble(tb.Compute("Count(" + fieldName + ")", filtrt)).ToString(stringFormat);
                            break;
                        case "Maximum":
                            sumString = FormatComputed(tb.Compute("Max(" + fieldName + ")", filtrt), stringFormat);
                            break;
                        case "Minimum":
                            sumString = FormatComputed(tb.Compute("Min(" + fieldName + ")", filtrt), stringFormat);
                            break;
                        default:
                            break;
                    }

                    // The computed text is stored as StringFormat, and ValueSummaryCalculator
                    // displays it.
                    this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new JalroTra.ExSummaryDefinition()
                    {
                        SourceFieldName = fieldName,
                        StringFormat = sumString,
                        Calculator = new JalroTra.ValueSummaryCalculator()
                    });
                }
            }
        }

        /// <summary>
        /// DataTable.Compute returns DBNull when no row matches for Sum, Avg, Max or Min; that case
        /// is shown as 0, so with "#,##0" an empty match gives "0".
        /// </summary>
        private static string FormatComputed(object value, string format)
        {
            return (value == null || value == DBNull.Value ? 0 : Convert.ToDouble(value)).ToString(format);
        }

        /// <summary>
        /// Shows given text as the summary of each field; value holds one entry per field or one
        /// shared entry, and any other length adds nothing.
        /// </summary>
        public void AddValueSummary(string[] fieldNames, string[] value)
        {
            if (fieldNames.Length == value.Length || value.Length == 1)
            {
                string fix = string.Empty;

                string suffix = string.Empty;

                for (int i = 0; i < fieldNames.Length; i++)
                {
                    fix = string.Empty;
                    if (value.Length == 1)
                        fix = value[0];
                    else
                        fix = value[i];

                    suffix = string.Empty;

                    // Finds the Tag of the field with this name in the first layout; when a
                    // non-null Tag exists, it is used as a composite format string.
                    var fieldList = (from p in this.frmBrw.oBrowse.FieldLayouts[0].Fields where p.Name == fieldNames[i] select p.Tag).ToList<object>();
                    decimal res = 0;
                    // If the text parses as a decimal in the current culture it is formatted with
                    // the Tag, otherwise it is shown as given; for example Tag "{0:N2}" with
                    // "1234.5" gives "1,234.50" under en-US.
                    this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new JalroTra.ExSummaryDefinition()
                    {
                        SourceFieldName = fieldNames[i],
                        StringFormat = fieldList.Count == 0 ? fix : (fieldList[0] == null ? fix : (decimal.TryParse(fix, out res) ? string.Format(fieldList[0].ToString(), res) : fix)),
                        Calculator = new JalroTra.ValueSummaryCalculator()
                    });
                }
            }
        }
    }
}

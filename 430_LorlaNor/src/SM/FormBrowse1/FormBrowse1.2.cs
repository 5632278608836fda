/*
 * Wraps a browse window whose Infragistics XamDataGrid shows a DataView, and turns the window's
 * keys, mouse clicks and toolbar into events that the caller subscribes to. One constructor builds
 * the grid's field layout from the field list straight away. The parameterless one leaves the
 * caller to set ObrowseView and BrowseFields and then call InitFormBrowse(). When the window's
 * Loaded event fires, the grid is bound and handlers are attached, and each toolbar button is
 * shown only if its F-key event has a subscriber. Events must therefore be subscribed before Show
 * or ShowDialog. Helpers add summary rows to the grid or export it to Excel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using JalroTra;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SmErrorLib;
using System.Threading;
using Microsoft.Win32;

namespace LorlaNor.SM.FormBrowse1
{
    public class FormBrowse1
    {
        #region Public Properties
        public DataView ObrowseView;
        /// <summary>
        /// Returns null when nothing is active or when the active record is not a data record, so
        /// callers can test for null instead of casting.
        /// </summary>
        public DataRecord ActiveRecord { get { return frmBrw.GrdBrowse.ActiveRecord != null && frmBrw.GrdBrowse.ActiveRecord.RecordType == RecordType.DataRecord ? (DataRecord)frmBrw.GrdBrowse.ActiveRecord : null; } }
        public XamDataGrid DataGrid { get { return frmBrw.GrdBrowse; } }
        protected string _fields { get; set; }
        public string BrowseFields { get { return _fields; } set { _fields = value; } }
        /// <summary>
        /// Created with the field initializer, so it exists before either constructor body runs.
        /// Every method here works on this one window instance.
        /// </summary>
        public LorlaNor.SM.SMFormBrowse1.FrmBrowse1 frmBrw = new LorlaNor.SM.SMFormBrowse1.FrmBrowse1();
        /// <summary>
        /// Only the single-click drill-down path checks this flag.
        /// </summary>
        public bool AllowModifyVoucher = true;
        #endregion
        public FormBrowse1()
        {
            frmBrw.Loaded += frmBrw_Loaded;
        }
        /// <summary>
        /// Builds the field layout at once and keeps the view and field list for the Loaded
        /// handler, which binds the grid and builds the sum fields later.
        /// </summary>
        public FormBrowse1(SysLib.SysObject SysObj, DataView dv, string strBrowse)
        {
            ObrowseView = dv;
            BrowseFields = strBrowse;
            // khởi tạo form
            InitFormBrowse(ref frmBrw, dv, strBrowse);
            frmBrw.Loaded += new RoutedEventHandler(frmBrw_Loaded);
        }
        void frmBrw_Loaded(object sender, RoutedEventArgs e)
        {
            BrowseHelper.LoadedBrowse(frmBrw.oBrowse);

            // Edit is looked up in ListToolBar, while the other buttons are in ToolBar. Each
            // button follows one event: Edit/F3, New/F4, View/F2, Copy/F5, Print/F7, Delete/F8 and
            // Option/F11. Visibility is read only here, so events subscribed after load leave
            // their buttons hidden.
            Button btnEdit = frmBrw.ListToolBar.FindName("btnEdit") as Button;
            if (btnEdit != null) btnEdit.Visibility = (F3 == null) ? Visibility.Collapsed : Visibility.Visible;

            Button btnNew = frmBrw.ToolBar.FindName("btnNew") as Button;
            if (btnNew != null) btnNew.Visibility = (F4 == null) ? Visibility.Collapsed : Visibility.Visible;

            Button btnView = frmBrw.ToolBar.FindName("btnView") as Button;
            if (btnView != null) btnView.Visibility = (F2 == null) ? Visibility.Collapsed : Visibility.Visible;

            Button btnCopy = frmBrw.ToolBar.FindName("btnCopy") as Button;
            if (btnCopy != null) btnCopy.Visibility = (F5 == null) ? Visibility.Collapsed : Visibility.Visible;

            Button btnPrint = frmBrw.ToolBar.FindName("btnPrint") as Button;
            if (btnPrint != null) btnPrint.Visibility = (F7 == null) ? Visibility.Collapsed : Visibility.Visible;

            Button btnDelete = frmBrw.ToolBar.FindName("btnDelete") as Button;
            if (btnDelete != null) btnDelete.Visibility = (F8 == null) ? Visibility.Collapsed : Visibility.Visible;

            Button btnOption = frmBrw.ToolBar.FindName("btnOption") as Button;
            if (btnOption != null) btnOption.Visibility = (F11 == null) ? Visibility.Collapsed : Visibility.Visible;

            // The grid is bound here rather than in the constructor, so it uses whatever
            // ObrowseView holds when the window loads.
            frmBrw.GrdBrowse.DataSource = ObrowseView;
            if (frmBrw.GrdBrowse.Records.Count > 0)
            {
                // Runs at Background priority so the grid has built its records before the first
                // row is made active and focused.
                frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    frmBrw.GrdBrowse.ActiveRecord = frmBrw.GrdBrowse.Records[0] as DataRecord;
                    frmBrw.GrdBrowse.Focus();
                }));
            }
            frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
            frmBrw.GrdBrowse.MouseDoubleClick += new MouseButtonEventHandler(GrdBrowse_MouseDoubleClick);
            frmBrw.GrdBrowse.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(GrdBrowse_PreviewMouseLeftButtonDown);
            frmBrw.UpdateLayout();
            // Raised after binding and handler wiring but before the fixing settings and sum
            // fields are set up. The window is passed as the sender, not this wrapper.
            if (FormBrowse_Loaded != null) FormBrowse_Loaded(sender, new RoutedEventArgs());

            // Fields can be moved only within their logical row. Fixing stays off unless at least
            // one field in the first layout shows its fixed button, and then only near-side fixing
            // is allowed.
            DataGrid.FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.WithinLogicalRow;
            DataGrid.FieldSettings.AllowFixing = AllowFieldFixing.No;
            for (int j = 0; j < frmBrw.GrdBrowse.FieldLayouts[0].Fields.Count; j++)
            {
                if (frmBrw.GrdBrowse.FieldLayouts[0].Fields[j].FixedButtonVisibility == Visibility.Visible)
                {
                    DataGrid.FieldSettings.AllowFixing = AllowFieldFixing.Near;
                    break;
                }
            }

            // Needs the grid already bound and laid out, which is why it comes after setting
            // DataSource.
            SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, frmBrw.GrdBrowse, BrowseFields);
            // Deferred like the first-row activation, so the language change runs after pending
            // layout work.
            frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                   new Action(() =>
                   {
                       frmBrw.ChangeLanguage();
                   }));
        }

        /// <summary>
        /// Single-click drill-down applies only in DrillDownType "1". Extra presses of a
        /// multi-click are ignored, so one double-click does not drill down twice. Clicks outside
        /// controls accepted by IsDrilDownControl are ignored.
        /// </summary>
        void GrdBrowse_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount > 1) return;
                if (AllowModifyVoucher == false) return;
                if (BrowseHelper.DrillDownType != "1") return;
                if (BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType()) == false) return;
                BrowseHelper.DrillDown(frmBrw.oBrowse);
            }
            catch (Exception ex)
            {
                // Exceptions from drill-down are logged instead of being passed up to the WPF
                // input pipeline.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Double-click drill-down handles every DrillDownType other than "1", so the two click
        /// paths never both act on the same setting.
        /// </summary>
        void GrdBrowse_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (BrowseHelper.DrillDownType == "1") return;
            if (BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType()) == false) return;
            BrowseHelper.DrillDown(frmBrw.oBrowse);
        }

        /// <summary>
        /// Preview handler on the window, so it sees keys before the focused grid does. Here F4
        /// fires only with Ctrl held, while the grid's KeyUp raises it on plain F4.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    // thoát
                    if (Esc != null) this.Esc(this, new EventArgs());
                    break;
                case Key.F1:
                    if (F1 != null) this.F1(this, new EventArgs());
                    break;
                case Key.F2:
                    if (F2 != null) this.F2(this, new EventArgs());
                    break;
                case Key.F3:
                    if (F3 != null) this.F3(this, new EventArgs());
                    break;
                case Key.F4:
                    if (F4 != null && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))) this.F4(this, new EventArgs());
                    break;
                case Key.F5:
                    if (F5 != null) this.F5(this, new EventArgs());
                    break;
                case Key.F6:
                    if (F6 != null) this.F6(this, new EventArgs());
                    break;
                case Key.F7:
                    if (F7 != null) this.F7(this, new EventArgs());
                    break;
                case Key.F8:
                    if (F8 != null) this.F8(this, new EventArgs());
                    break;
                case Key.F9:
                    if (F9 != null) F9(this, new EventArgs());
                    break;
                case Key.F10:
                    if (F10 != null) F10(this, new EventArgs());
                    break;
                case Key.F11:
                    if (F11 != null) F11(this, new EventArgs());
                    break;
                case Key.F12:
                    if (F12 != null) F12(this, new EventArgs());
                    break;
                default:
                    break;
            }
            // Ctrl+P prints through F7, but only when the left Ctrl key is held.
            if (e.Key == Key.P && Keyboard.IsKeyDown(Key.LeftCtrl) && F7 != null)
                this.F7(this, new EventArgs());

            // Ctrl+N is a second shortcut for F4 (new), with either Ctrl key.
            if (e.Key == Key.N && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && F4 != null)
                this.F4(this, new EventArgs());

            // Left Ctrl+S exports without show-all and then reactivates the first row. Ctrl+E
            // exports with show-all and leaves the selection alone.
            if (e.Key == Key.S && Keyboard.IsKeyDown(Key.LeftCtrl))
                ExportToExcel();

            if (e.Key == Key.E && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                ExportToExcel(true);

            // Ctrl+Shift+C puts the text of the browse fields on the clipboard. C is read from the
            // keyboard state rather than from e.Key.
            if (Keyboard.IsKeyDown(Key.C) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                Clipboard.SetDataObject(SysFunc.GenerateStringBrowse(DataGrid, BrowseFields));
        }
        /// <summary>
        /// Mở màn hình
        /// </summary>
        public void ShowDialog()
        {
            // BrowseHelper prepares the window before it opens. ShowDialog blocks until the window
            // closes, while Show returns at once.
            BrowseHelper.ShowBrowse(frmBrw);
            frmBrw.ShowDialog();
        }
        public void Show()
        {
            BrowseHelper.ShowBrowse(frmBrw);
            frmBrw.Show();
        }

        /// <summary>
        /// Needed after the parameterless constructor, once ObrowseView and BrowseFields are set.
        /// Without it the grid gets no field layout.
        /// </summary>
        public void InitFormBrowse()
        {
            InitFormBrowse(ref frmBrw, ObrowseView, _fields);
        }

        /// <summary>
        /// Khởi tạo màn hình
        /// </summary>
        /// <param name="oForm">Form thao tác</param>
        /// <param name="dt">Nguồn dữ liệu</param>
        /// <param name="strBrowse">Danh sách các trường hiển thị</param>
        void InitFormBrowse(ref LorlaNor.SM.SMFormBrowse1.FrmBrowse1 oForm, DataView dt, string strBrowse)
        {
            // Khởi tạo XamDataGrid
            XmlLanguage lang = XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            // Gives the window the current thread culture, so WPF formats dates and numbers in the
            // grid by that culture.
            oForm.Language = lang;
            // The layout is built from the field list and the table's schema, and added as the
            // grid's first layout.
            FieldLayout flayout = SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, oForm.GrdBrowse, strBrowse, dt.Table);
            oForm.GrdBrowse.FieldLayouts.Add(flayout);

            // Places the window at the top-left corner of the screen.
            oForm.Left = 0;
            oForm.Top = 0;
            // Attached here, so the grid's key-up dispatch only exists when this initializer has
            // run.
            oForm.GrdBrowse.KeyUp += new KeyEventHandler(GrdBrowse_KeyUp);
        }
        public delegate void Form_Loaded(object sender, EventArgs e);
        /// <summary>
        /// Raised from the window's Loaded handler, after the grid is bound.
        /// </summary>
        public event Form_Loaded FormBrowse_Loaded;
        public delegate void GridKeyUp_Esc(object sender, EventArgs e);
        /// <summary>
        /// Esc is raised only from the window's PreviewKeyDown, never from the grid's KeyUp.
        /// </summary>
        public event GridKeyUp_Esc Esc;
        public delegate void GridKeyUp_F1(object sender, EventArgs e);
        public event GridKeyUp_F1 F1;
        public delegate void GridKeyUp_F2(object sender, EventArgs e);
        public event GridKeyUp_F2 F2;
        public delegate void GridKeyUp_F3(object sender, EventArgs e);
        /// <summary>
        /// Subscribing to any of F2, F3, F4, F5, F7, F8 or F11 before load also makes its toolbar
        /// button visible.
        /// </summary>
        public event GridKeyUp_F3 F3;
        public delegate void GridKeyUp_F4(object sender, EventArgs e);
        public event GridKeyUp_F4 F4;
        public delegate void GridKeyUp_F5(object sender, EventArgs e);
        public event GridKeyUp_F5 F5;
        public delegate void GridKeyUp_F6(object sender, EventArgs e);
        public event GridKeyUp_F6 F6;
        public delegate void GridKeyUp_F7(object sender, EventArgs e);
        public event GridKeyUp_F7 F7;
        public delegate void GridKeyUp_F8(object sender, EventArgs e);
        public event GridKeyUp_F8 F8;
        public delegate void GridKeyUp_F9(object sender, EventArgs e);
        public event GridKeyUp_F9 F9;
        public delegate void GridKeyUp_F10(object sender, EventArgs e);
        public event GridKeyUp_F10 F10;
        public delegate void GridKeyUp_F11(object sender, EventArgs e);
        public event GridKeyUp_F11 F11;
        public delegate void GridKeyUp_F12(object sender, EventArgs e);
        public event GridKeyUp_F12 F12;
        public delegate void GridKeyUp_All(object sender, EventArgs e);
        /// <summary>
        /// Receives the raw KeyEventArgs, so subscribers can handle any key themselves.
        /// </summary>
        public event GridKeyUp_All KeyUp_All;

        void GrdBrowse_KeyUp(object sender, KeyEventArgs e)
        {
            // Once any KeyUp_All handler is attached, it gets the key and the grid's own key-up
            // dispatch is suppressed. The form-level PreviewKeyDown still raises the F-key events.
            if (KeyUp_All != null) { KeyUp_All(this, e); return; }

            // Unlike the window handler, F4 here needs no Ctrl and there is no Esc case.
            switch (e.Key)
            {
                case Key.F1:
                    if (F1 != null) this.F1(this, new EventArgs());
                    break;
                case Key.F2:
                    if (F2 != null) this.F2(this, new EventArgs());
                    break;
                case Key.F3:
                    if (F3 != null) this.F3(this, new EventArgs());
                    break;
                case Key.F4:
                    if (F4 != null) this.F4(this, new EventArgs());
                    break;
                case Key.F5:
                    if (F5 != null) this.F5(this, new EventArgs());
                    break;
                case Key.F6:
                    if (F6 != null) this.F6(this, new EventArgs());
                    break;
                case Key.F7:
                    if (F7 != null) this.F7(this, new EventArgs());
                    break;
                case Key.F8:
                    if (F8 != null) this.F8(this, new EventArgs());
                    break;
                case Key.F9:
                    if (F9 != null) F9(this, new EventArgs());
                    break;
                case Key.F10:
                    if (F10 != null) F10(this, new EventArgs());
                    break;
                case Key.F11:
                    if (F11 != null) F11(this, new EventArgs());
                    break;
                case Key.F12:
                    if (F12 != null) F12(this, new EventArgs());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Path for left Ctrl+S. The Background-priority step returns the first row and focus to
        /// the grid after the save dialog closes.
        /// </summary>
        private void ExportToExcel()
        {
            ExportToExcel(false);
            if (frmBrw.GrdBrowse.Records.Count > 0)
            {
                frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    frmBrw.GrdBrowse.ActiveRecord = frmBrw.GrdBrowse.Records[0] as DataRecord;
                    frmBrw.GrdBrowse.Focus();
                }));
            }
        }

        private void ExportToExcel(bool isShowAll)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            // The file name is the title passed through SysFunc.Cat_Dau, with ':', '/', '"' and
            // '.' replaced by '_', and the date added. For a short date pattern such as
            // dd/MM/yyyy, the date appears in the form dd-MM-yyyy, so no '/' is left in the name.
            string filename = SysFunc.Cat_Dau(frmBrw.Title.Trim()).Replace(':', '_').Replace('/', '_');
            filename = filename.Replace('"', '_').Replace(".", "_");
            filename = filename + " (" + DateTime.Now.Date.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";
            sfd.FileName = filename;
            // More than 65536 rows or 256 columns exceeds the sheet limits of the old .xls format,
            // so only .xlsx is offered then.
            if ((frmBrw.oBrowse.DataSource as DataView).Count > 65536 || (frmBrw.oBrowse.DataSource as DataView).Table.Columns.Count > 256) sfd.Filter = "Excel 2007|*.xlsx";
            else sfd.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";
            sfd.Title = "Save a file";
            if (!sfd.ValidateNames) sfd.FileName = "";
            // Export happens only if the user confirms with a non-empty name. Cancelling does
            // nothing.
            if (sfd.ShowDialog() == true && !string.IsNullOrEmpty(sfd.FileName))
            {
                GridViewExporter gvwExport = new GridViewExporter();
                gvwExport.Export(frmBrw.oBrowse, sfd.FileName, isShowAll, JalroTra.StartupBase.SysObj);
            }
        }

        /// <summary>
        /// The grid works out these summaries itself. Each field gets the same format and
        /// calculator on the first layout of oBrowse.
        /// </summary>
        public void AddTotalSummary(string[] fieldNames, string stringFormat, SummaryCalculator kindSum)
        {

            for (int i = 0; i < fieldNames.Length; i++)
                frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new ExSummaryDefinition() { SourceFieldName = fieldNames[i], StringFormat = stringFormat, Calculator = kindSum });
        }

        /// <summary>
        /// Works out each value now with DataTable.Compute on a ToTable snapshot of the bound view.
        /// The result is stored as fixed text shown through a ValueSummaryCalculator. Nothing
        /// happens if there is no data source, or if filter is neither one entry per field nor a
        /// single shared entry.
        /// </summary>
        public void AddTotalSummary(string[] fieldNames, string stringFormat, string[] filter, SummaryCalculator kindSum)
        {
            if (DataGrid.DataSource != null)
            {
                if (fieldNames.Length == filter.Length || filter.Length == 1)
                {
                    DataView dv = DataGrid.DataSource as DataView;
                    DataTable dt = dv.ToTable();
                    string columnName = "";
                    for (int i = 0; i < fieldNames.Length; i++)
                    {
                        columnName = fieldNames[i];
                        string columnFilter = string.Empty;
                        // With a single filter, every field uses it. For example, fields {A, B}
                        // with filter {"X > 0"} sums A and B over the rows where X > 0. An empty
                        // filter selects all rows.
                        if (filter.Length == 1) columnFilter = filter[0];
                        else columnFilter = filter[i];
                        string kq = string.Empty;
                        // The calculator is matched by its Name. Any other name leaves kq empty,
                        // so the summary shows empty text.
                        switch (kindSum.Name)
                        {
                            case "Sum":
                                double dSum = ToDoubleOrZero(dt.Compute("Sum(" + columnName + ")", columnFilter));
                                kq = dSum.ToString(stringFormat);
                                break;
                            case "Average":
                                double dAvg = ToDoubleOrZero(dt.Compute("Avg(" + columnName + ")", columnFilter));
                                kq = dAvg.ToString(stringFormat);
                                break;
                            case "Count":
                                // Count over no rows gives 0 rather than DBNull, so a direct
                                // conversion is enough here.
                                double dCount = Convert.ToDouble(dt.Compute("Count(" + columnName + ")", columnFilter));
                                kq = dCount.ToString(stringFormat);
                                break;
                            case "Maximum":
                                double dMax = ToDoubleOrZero(dt.Compute("Max(" + columnName + ")", columnFilter));
                                kq = dMax.ToString(stringFormat);
                                break;
                            case "Minimum":
                                double dMin = ToDoubleOrZero(dt.Compute("Min(" + columnName + ")", columnFilter));
                                kq = dMin.ToString(stringFormat);
                                break;
                        }
                        frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new ExSummaryDefinition() { SourceFieldName = columnName, StringFormat = kq, Calculator = new ValueSummaryCalculator() });

                    }
                }
            }

        }

        private static double ToDoubleOrZero(object value)
        {
            return value == null || value == DBNull.Value ? 0 : Convert.ToDouble(value);
        }

        /// <summary>
        /// Adds fixed summary text per field. value is either one entry per field or a single entry
        /// shared by all fields. Mismatched lengths add nothing.
        /// </summary>
        public void AddValueSummary(string[] fieldNames, string[] value)
        {
            string columnValue;
            if (fieldNames.Length == value.Length || value.Length == 1)
            {
                for (int i = 0; i < fieldNames.Length; i++)
                {
                    columnValue = string.Empty;
                    if (value.Length == 1) columnValue = value[0];
                    else columnValue = value[i];

                    // Collects the Tag of each field with this name. Only the first Tag is used,
                    // as a composite format string.
                    List<object> lstFields = frmBrw.oBrowse.FieldLayouts[0].Fields.Where(p => p.Name == fieldNames[i]).Select(p => p.Tag).ToList();
                    decimal dResult = 0;
                    // If the Tag is present and the value parses as a decimal in the current
                    // culture, the Tag formats it. For example, Tag "{0:N0}" with "1500" gives
                    // "1,500" under en-US. Otherwise the text is used as it stands.
                    frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new ExSummaryDefinition() { SourceFieldName = fieldNames[i], StringFormat = lstFields.Count == 0 ? columnValue : lstFields[0] == null ? columnValue : Decimal.TryParse(columnValue, out dResult) ? string.Format(lstFields[0].ToString(), dResult) : columnValue, Calculator = new ValueSummaryCalculator() });

                }
            }
        }

    }

}

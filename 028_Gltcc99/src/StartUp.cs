/*
 * Runs one report from start to finish. It shows the GltccLoc filter dialog, bound to a one-row
 * filter table, and builds a stored-procedure command from what the user picks. It then runs the
 * command and shows the first result table in a FormBrowse grid, limited to rows whose in_ck
 * equals 1. Static fields keep the dates, currency, unit prefix and form index so the browse key
 * handlers can reuse them: CTRL_R re-runs the command and rebuilds the layout, F5 opens a detail
 * query for the active row, F7 previews a printout, F4 opens GltccF4 and CTRL_L shows the filter
 * again. The process exits when the dialog is cancelled, the query returns nothing, or the browse
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using JalroTra;
using System.Windows.Controls;
using System.Windows.Media;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using System.Diagnostics;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System.Linq;
using System.Data.SqlClient;
using System.Windows.Data;
using System.Threading;

namespace Gltcc99
{
    /// <summary>
    /// StartupBase subclass whose Run override is the entry point; it blocks inside Show until the
    /// process exits.
    /// </summary>
    public class StartUp : StartupBase
    {
        
        /// <summary>
        /// Result dataset. Table 0 is the report, and the filter table is appended after it so the
        /// filter travels with the dataset; the F5 handler reads Tables[1].
        /// </summary>
        DataSet dsGltcc;
        /// <summary>
        /// Command row from SysFunc.GetCommandInfo. It supplies the browse field lists (Vbrowse1/2,
        /// Ebrowse1/2), the titles Bar and Bar2, store_proc and rep_file.
        /// </summary>
        DataRow drCommandInfo;
        FormBrowse oBrowse;
        /// <summary>
        /// One-row header table (period dates, currency, two names), copied as the first table of
        /// the F7 print dataset.
        /// </summary>
        public static DataTable dtInfo;
        /// <summary>
        /// First table of dsGltcc. CTRL_R replaces it, and F7 selects the in_ck = 1 rows from it.
        /// </summary>
        public static DataTable dtGltcc;
        public static string K_XML = "";
        /// <summary>
        /// Built by GenSql and executed once in Show. CTRL_R executes it again with the same
        /// parameter values.
        /// </summary>
        SqlCommand cmdQuery;
        /// <summary>
        /// Pipe-split browse definition. Slot 0 is the default column list, 1 is used for GND
        /// templates, 2 is the F5 detail list, 3 feeds TemplateFields and 4 is used for NOIBO
        /// templates.
        /// </summary>
        string[] sFieldArrays;

        /// <summary>
        /// Single-row filter table set as the dialog's DataContext. Its columns are added in Show
        /// in the same order as the positional Rows.Add values there.
        /// </summary>
        DataTable dtFilter = new DataTable("Filter");
        public static string M_TT_QD = "";
        public static string NH_BC = "";
        public static string M_MAU_TT_QD = "";
        public static string M_VERSION_HTKK = "";
        //Thong tin dau vao
        public static DateTime _ngay_ct1, _ngay_ct2, _ngay_ct3, _ngay_ct4, M_ngay_ct0;
        /// <summary>
        /// Stays "VND" only until Show overwrites it with the M_MA_NT0 option.
        /// </summary>
        public static string M_ma_nt0 = "VND";
        GltccLoc loc = null;

        /// <summary>
        /// Unit code typed in the dialog. GenSql and the F5 query both append "%" to it, so an
        /// empty code matches every unit.
        /// </summary>
        static string _ma_dvcs = "";
        public static string TemplateId = "GLTCC99";
        public static string TemplateFields = "";
        /// <summary>
        /// Report form index read from cbmau_bc. 0 selects the browse1 lists and styles only
        /// ky_nay/ky_truoc; any other value selects browse2 and also styles the _nt columns.
        /// </summary>
        static int mau = 0;

        /// <summary>
        /// Sets the namespace before Show so later lookups in the base class see it, then opens the
        /// report for the current menu id.
        /// </summary>
        public override void Run()
        {
            Namespace = "Gltcc99";
            Show(Menu_Id);
        }

        /// <summary>
        /// Options are read before the guard, so a missing command row returns without showing
        /// anything.
        /// </summary>
        void Show(string id)
        {
            // The other fields in this method read drCommandInfo, which is why an empty row ends
            // the method at once.
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);
            M_ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            M_VERSION_HTKK = (string)SysObj.GetOption("M_VER_HTKK_NEW");

            string M_TEN_GD = SysObj.GetOption("M_TEN_GD").ToString();
            string M_TEN_KTT = SysObj.GetOption("M_TEN_KTT").ToString();
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                return;
            }
            {
                {
                    try
                    {
                        // If M_NGAY_KY1 or K_XML cannot be read or cast, the exception is
                        // swallowed and the earlier static values are kept.
                        M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                        K_XML = SysObj.GetOption("K_XML").ToString();
                    }
                    catch (Exception e)
                    {

                    }


                    // Column order here must match the positional dtInfo.Rows.Add later in this
                    // method.
                    dtInfo = new DataTable("tblInfo");
                    dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
                    dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
                    
                    dtInfo.Columns.Add("ma_nt0");
                    dtInfo.Columns.Add("ten_gd");
                    dtInfo.Columns.Add("ten_ktt");
                    dtFilter.Columns.AddRange(new DataColumn[] {new DataColumn("ngay_ct1", typeof(DateTime)), new DataColumn("ngay_ct2", typeof(DateTime))});
                    dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct3", typeof(DateTime)), new DataColumn("ngay_ct4", typeof(DateTime)), new DataColumn("ngay_ct5", typeof(DateTime)) });
                    dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("luy_ke", typeof(bool)) });
                    dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("mau_bc", typeof(int)) });
                    dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("chon_mau", typeof(string)) });
                    // Positional values: ngay_ct1 and ngay_ct2 from the static fields, ngay_ct3
                    // and ngay_ct4 empty (stored as DBNull), ngay_ct5 = M_ngay_ct0, luy_ke false,
                    // mau_bc 1, chon_mau TemplateId.
                    dtFilter.Rows.Add(_ngay_ct1, _ngay_ct2, null, null, M_ngay_ct0, false, 1, TemplateId);
                    if (M_LAN == "V") sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                    else sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                            // Needs at least four pipe-separated parts in the browse1 string, or
                            // indexing slot 3 throws.
                            TemplateFields = sFieldArrays[3];
                    loc = new GltccLoc();
                    loc.DisplayLanguage = M_LAN;
                    loc.DataContext = dtFilter;
                    loc.BindingSysObj = SysObj;
                    // Gives the dialog a reference to this instance; GenSql is public so it can be
                    // called through it.
                    loc.Xuly = this;
                    loc.Title = SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString());
                    LorlaNor.SysFunc.LoadIcon(loc);
                    if (M_LAN != "V")
                        loc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString());

                    try
                    {
                        // A false result ends the process. An exception from the dialog is only
                        // shown in a message box, and execution goes on to GenSql.
                        if (!loc.ShowDialog())
                        {
                            Environment.Exit(0);
                            return;
                        }
                    }
                    catch (Exception e_)
                    {
                        MessageBox.Show(e_.Message);
                    }
                    // GenSql must run after the dialog closes because it reads the dialog's
                    // controls and the edited filter row.
                    GenSql();
                    dsGltcc = SysObj.ExcuteReader(cmdQuery);

                    if (dsGltcc == null || dsGltcc.Tables.Count == 0)
                    {
                        Environment.Exit(0);
                        return;
                    }
                    // The null and empty-table check above guarantees Tables[0] exists here.
                    dtGltcc = dsGltcc.Tables[0];

                    // To use F5 on SubForm
                    dsGltcc.Tables.Add(dtFilter);

                    // Added after GenSql so the header row carries the dates the user just picked.
                    dtInfo.Rows.Add(_ngay_ct1, _ngay_ct2, M_ma_nt0, M_TEN_GD, M_TEN_KTT);

                    // int.Parse throws if the combo value is null or not numeric.
                    mau = int.Parse((loc.cbmau_bc.Value).ToString());
                    if (M_LAN == "V")
                        if (mau == 0)
                            sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                        else
                            sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
                    else
                        if (mau == 0)
                            sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                        else
                            sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
                    // The nh_bc of the selected template, upper-cased and trimmed, picks the
                    // column list. For example "gnd01 " becomes "GND01" and uses slot 1,
                    // "NOIBO..." uses slot 4, and anything else uses slot 0.
                    string bcol = "";
                    if (((DataRowView)loc.cboChon_mau.SelectedItem).Row["nh_bc"].ToString().ToUpper().Trim().StartsWith("GND"))
                        bcol = sFieldArrays[1];
                    else
                    if (((DataRowView)loc.cboChon_mau.SelectedItem).Row["nh_bc"].ToString().ToUpper().Trim().StartsWith("NOIBO"))
                        bcol = sFieldArrays[4];
                    else
                        bcol = sFieldArrays[0];
                    {
                        // The grid binds to the table's DefaultView, so CTRL_R and F7 read
                        // RowFilter from that same view.
                        oBrowse = new FormBrowse(SysObj, dtGltcc.DefaultView, bcol);

                        // All handlers are attached before ShowDialog, because the call blocks
                        // until the browse window closes.
                        oBrowse.DataGrid.Loaded += DataGrid_Loaded;
                        oBrowse.F5 += new FormBrowse.GridKeyUp_F5(_browser_F5);
                        // Also catches a plain F5 press at the window level and routes it to the
                        // same detail handler as the grid's F5 event.
                        oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);

                        oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
                        oBrowse.F7 += new FormBrowse.GridKeyUp_F7(_browser_F7);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                        ((XamDataGrid)oBrowse.DataGrid).FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;

                        ((XamDataGrid)oBrowse.DataGrid).RecordActivated += new EventHandler<Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs>(DataGrid_RecordActivated);
                        // The button is inserted only if the toolbar named tbReport exists. Insert
                        // at index 5 needs at least five items already there.
                        object ToolBar = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                        if (ToolBar != null)
                        {
                            ToolBar tbReport = ToolBar as ToolBar;
                            ToolBarButton btnExportXml = new JalroTra.ToolBarButton();
                            btnExportXml.BorderBrush = System.Windows.Media.Brushes.Transparent;
                            btnExportXml.Name = "btnF4";
                            btnExportXml.Text = "Xuất XML";
                            btnExportXml.ToolTip = "F4";
                            btnExportXml.ImagePath = "Images\\AddNew.png";
                            btnExportXml.Click += new RoutedEventHandler(exportXml_Click);
                            tbReport.Items.Insert(5, btnExportXml);
                        }
                        

                        LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);

                        oBrowse.frmBrw.DisplayLanguage = M_LAN;
                        oBrowse.frmBrw.EscToClose = true;
                        oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
                        if (M_LAN != "V")
                            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());
                        // Shows only rows whose in_ck equals 1. F7 prints the same subset with its
                        // "in_ck = 1" select.
                        RecordFilter recordFilter = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
                        recordFilter.Conditions.Add(new ComparisonCondition(ComparisonOperator.Equals, 1));
                        oBrowse.frmBrw.LanguageID = "Gltcc99Browse";
                        oBrowse.ShowDialog();
                    }
                    // Reached when the browse dialog closes, so closing the grid ends the process.
                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Shows the filter window again. Focus is set at Background priority so it runs after the
        /// window has become visible and been laid out.
        /// </summary>
        void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;
            loc.Dispatcher.BeginInvoke(new Action(delegate()
            {
                loc.txtNgay_ct1.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
            
        }

        /// <summary>
        /// The toolbar button passes null arguments into the F4 handler, which ignores them.
        /// </summary>
        void exportXml_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(null, null);
        }
        /// <summary>
        /// Opens GltccF4 modally with the same title rule as the browse window: Bar for Vietnamese,
        /// Bar2 otherwise.
        /// </summary>
        void oBrowse_F4(object sender, EventArgs e)
        {
            GltccF4 frmGltccF4 = new GltccF4();
            if (M_LAN == "V")
                frmGltccF4.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
            else
                frmGltccF4.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());
            frmGltccF4.ShowDialog();
        }

        /// <summary>
        /// Subscribes to RecordsInViewChanged once. The handler then detaches itself from Loaded,
        /// so reloading the grid does not add a second subscription.
        /// </summary>
        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = (BasicGridView)sender;
            grid.RecordsInViewChanged += (s, args) =>
            {                
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    // Each time the view changes, every record is checked. Rows whose bold column
                    // is "1" are drawn bold and all others normal; records without a realized
                    // presenter are skipped.
                    DataRecord DR = grid.Records[i] as DataRecord;
                    if (DR != null)
                    {
                        RecordPresenter presenter = RecordPresenter.FromRecord(DR);
                        if (presenter != null && DR.RecordType == RecordType.DataRecord)
                        {
                            if ((DR.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                            {
                                presenter.FontWeight = FontWeights.Bold;
                            }
                            else
                            {
                                presenter.FontWeight = FontWeights.Normal;
                            }                            
                        }
                    }
                }
            };

            grid.Loaded -= DataGrid_Loaded;
        }

        /// <summary>
        /// Maps kind to a bool for the read-only trigger: null or DBNull gives false, a trimmed "3"
        /// gives false, and any other value gives true. For example " 1" gives true, which locks
        /// the cell. ConvertBack turns null into "1" and passes other values through as text.
        /// </summary>
        [ValueConversion(typeof(string), typeof(bool))]
        private class KindConvrter : System.Windows.Data.IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value == null || value is DBNull)
                    return false;
                return value.ToString().Trim() != "3";
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value == null || value is DBNull)
                    return "1";
                return value.ToString();
            }
        }


        /// <summary>
        /// For the active data record, this finds the IsReadOnly setter in each amount field's
        /// editor style and sets it to true unless kind is "3". DBNull also counts as read-only.
        /// The cast expects kind to hold a string or DBNull.
        /// </summary>
        void DataGrid_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            XamDataGrid gridsheet = sender as XamDataGrid;
            if (gridsheet.ActiveRecord == null || gridsheet.ActiveRecord.RecordType != RecordType.DataRecord)
                return;

            DataRecord activeRecord = gridsheet.ActiveRecord as DataRecord;
            object kind = activeRecord.Cells["kind"].Value;
            
            // Form 0 handles ky_nay and, if present, ky_truoc. Other forms also handle ky_nay_nt
            // and ky_truocnt.
            if (mau == 0)
            {
                Style style = activeRecord.Cells["ky_nay"].Field.Settings.EditorStyle;
                
                if (style != null)
                {
                    Setter setterIsReadOnly = null;

                    foreach (SetterBase setterBase in style.Setters)
                    {
                        Setter setter = (Setter)setterBase;
                        if (setter.Property.Name == "IsReadOnly")
                        {
                            setterIsReadOnly = setter;
                        }
                    }

                    if (setterIsReadOnly == null)
                        setterIsReadOnly = new Setter();

                    setterIsReadOnly.Property = ValueEditor.IsReadOnlyProperty;
                    setterIsReadOnly.Value = (kind is DBNull || (string)kind != "3");
                }

                // ky_truoc may be absent from the layout, so its presence is checked by name
                // before Fields is indexed.
                if ((from p in gridsheet.FieldLayouts[0].Fields
                     where p.Name == "ky_truoc"
                     select p).Count() > 0)
                {
                    style = activeRecord.Cells["ky_truoc"].Field.Settings.EditorStyle;
                    if (style != null)
                    {
                        Setter setterIsReadOnly = null;

                        foreach (SetterBase setterBase in style.Setters)
                        {
                            Setter setter = (Setter)setterBase;
                            if (setter.Property.Name == "IsReadOnly")
                            {
                                setterIsReadOnly = setter;
                            }
                        }

                        if (setterIsReadOnly == null)
                            setterIsReadOnly = new Setter();

                        setterIsReadOnly.Property = ValueEditor.IsReadOnlyProperty;
                        setterIsReadOnly.Value = (kind is DBNull || (string)kind != "3");
                    }

                }

            }
            else
            {
                // Same lookup as the form 0 branch, repeated for the base-currency columns when a
                // foreign-currency form is chosen.
                Style style = activeRecord.Cells["ky_nay"].Field.Settings.EditorStyle;
                if (style != null)
                {
                    Setter setterIsReadOnly = null;

                    foreach (SetterBase setterBase in style.Setters)
                    {
                        Setter setter = (Setter)setterBase;
                        if (setter.Property.Name == "IsReadOnly")
                        {
                            setterIsReadOnly = setter;
                        }
                    }

                    if (setterIsReadOnly == null)
                        setterIsReadOnly = new Setter();

                    setterIsReadOnly.Property = ValueEditor.IsReadOnlyProperty;
                    setterIsReadOnly.Value = (kind is DBNull || (string)kind != "3");
                }

                if ((from p in gridsheet.FieldLayouts[0].Fields
                     where p.Name == "ky_truoc"
                     select p).Count() > 0)
                {
                    style = activeRecord.Cells["ky_truoc"].Field.Settings.EditorStyle;
                    if (style != null)
                    {
                        Setter setterIsReadOnly = null;

                        foreach (SetterBase setterBase in style.Setters)
                        {
                            Setter setter = (Setter)setterBase;
                            if (setter.Property.Name == "IsReadOnly")
                            {
                                setterIsReadOnly = setter;
                            }
                        }

                        if (setterIsReadOnly == null)
                            setterIsReadOnly = new Setter();

                        setterIsReadOnly.Property = ValueEditor.IsReadOnlyProperty;
                        setterIsReadOnly.Value = (kind is DBNull || (string)kind != "3");
                    }

                }

                // ky_nay_nt is indexed without a presence check, so the layout must contain it
                // whenever mau is not 0.
                style = activeRecord.Cells["ky_nay_nt"].Field.Settings.EditorStyle;
                if (style != null)
                {
                    Setter setterIsReadOnly = null;

                    foreach (SetterBase setterBase in style.Setters)
                    {
                        Setter setter = (Setter)setterBase;
                        if (setter.Property.Name == "IsReadOnly")
                        {
                            setterIsReadOnly = setter;
                        }
                    }

                    if (setterIsReadOnly == null)
                        setterIsReadOnly = new Setter();

                    setterIsReadOnly.Property = ValueEditor.IsReadOnlyProperty;
                    setterIsReadOnly.Value = (kind is DBNull || (string)kind != "3");
                }

                // ky_truocnt is optional, like ky_truoc, and is checked by name first.
                if ((from p in gridsheet.FieldLayouts[0].Fields
                     where p.Name == "ky_truocnt"
                     select p).Count() > 0)
                {
                    style = activeRecord.Cells["ky_truocnt"].Field.Settings.EditorStyle;
                    if (style != null)
                    {
                        Setter setterIsReadOnly = null;

                        foreach (SetterBase setterBase in style.Setters)
                        {
                            Setter setter = (Setter)setterBase;
                            if (setter.Property.Name == "IsReadOnly")
                            {
                                setterIsReadOnly = setter;
                            }
                        }

                        if (setterIsReadOnly == null)
                            setterIsReadOnly = new Setter();

                        setterIsReadOnly.Property = ValueEditor.IsReadOnlyProperty;
                        setterIsReadOnly.Value = (kind is DBNull || (string)kind != "3");
                    }

                }
            }
        }

        /// <summary>
        /// Builds two numeric editor styles, base currency and foreign currency, each with its own
        /// mask and format. Both get a trigger that makes cells read-only for records whose kind is
        /// not "3".
        /// </summary>
        void DataGrid_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            XamDataGrid masterGrid = sender as XamDataGrid;

            // Tạo mask
            string maskM_IP_TIEN = "{" + string.Format("double:-16.{0}", LorlaNor.SysFunc.GetFormatDecimal((string)SysObj.GetOption("M_IP_TIEN"))) + "}";
            // The decimal count comes from GetFormatDecimal on the option. If that returned 2, the
            // mask would be "{double:-16.2}".
            string maskM_IP_TIEN_NT = "{" + string.Format("double:-16.{0}", LorlaNor.SysFunc.GetFormatDecimal((string)SysObj.GetOption("M_IP_TIEN_NT"))) + "}";

            // Tạo Format
            string formatM_IP_TIEN = (string)SysObj.GetOption("M_IP_TIEN") + ";#";
            // Appending ";#" adds a second section, which .NET custom numeric formats apply to
            // negative values.
            string formatM_IP_TIEN_NT = (string)SysObj.GetOption("M_IP_TIEN_NT") + ";#";

            // One style per currency. They differ only in mask and format and share the provider,
            // prompt-character and trigger objects.
            Style xamNumericEditorMaskStyle = new Style(typeof(XamNumericEditor));
            Style xamNumericEditorMaskStyle_NT = new Style(typeof(XamNumericEditor));
           
            // Add mask
            Setter setterMaskMoney = new Setter(XamMaskedEditor.MaskProperty, maskM_IP_TIEN);
            Setter setterMaskMoneyNT = new Setter(XamMaskedEditor.MaskProperty, maskM_IP_TIEN_NT);
            // Add Format
            Setter moneyFormat = new Setter(ValueEditor.FormatProperty, formatM_IP_TIEN);
            Setter moneyFormatNT = new Setter(ValueEditor.FormatProperty, formatM_IP_TIEN_NT);
            // Add FormatProvider
            Setter formatProviderMoney = new Setter(ValueEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
            // Add PromptChar
            Setter promptCharMoney = new Setter(XamMaskedEditor.PromptCharProperty, ' ');

            // The format provider is the current thread culture at layout time, and the prompt
            // character is a space so unfilled mask positions show blank.
            xamNumericEditorMaskStyle.Setters.Add(setterMaskMoney);
            xamNumericEditorMaskStyle.Setters.Add(moneyFormat);
            xamNumericEditorMaskStyle.Setters.Add(formatProviderMoney);
            xamNumericEditorMaskStyle.Setters.Add(promptCharMoney);

            xamNumericEditorMaskStyle_NT.Setters.Add(setterMaskMoneyNT);
            xamNumericEditorMaskStyle_NT.Setters.Add(moneyFormatNT);
            xamNumericEditorMaskStyle_NT.Setters.Add(formatProviderMoney);
            xamNumericEditorMaskStyle_NT.Setters.Add(promptCharMoney);

            // The binding climbs to the enclosing CellValuePresenter and reads that record's kind
            // cell through KindConvrter. When the result is true, IsReadOnly is set to true, so a
            // null kind leaves the cell editable here.
            DataTrigger trigger = new DataTrigger();
            Binding bindingRecordKind = new Binding();
            bindingRecordKind.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1);
            bindingRecordKind.Path = new PropertyPath("Record.Cells[kind].Value");
            bindingRecordKind.Converter = new KindConvrter();
            Setter readOnlySetter = new Setter();
            readOnlySetter.Property = ValueEditor.IsReadOnlyProperty;
            readOnlySetter.Value = true;
            trigger.Binding = bindingRecordKind;
            trigger.Value = true;
            
            trigger.Setters.Add(readOnlySetter);

            // The same trigger instance is attached to both styles.
            xamNumericEditorMaskStyle.Triggers.Add(trigger);
            xamNumericEditorMaskStyle_NT.Triggers.Add(trigger);

            // Form 0 styles only the base-currency columns. Other forms give the _nt columns the
            // foreign style and the base columns the base style.
            if (mau == 0)
            {
                masterGrid.FieldLayouts[0].Fields["ky_nay"].Settings.EditorStyle = xamNumericEditorMaskStyle;
                if ((from p in masterGrid.FieldLayouts[0].Fields
                     where p.Name == "ky_truoc"
                     select p).Count() > 0)
                    masterGrid.FieldLayouts[0].Fields["ky_truoc"].Settings.EditorStyle = xamNumericEditorMaskStyle;
            }
            else
            {
                masterGrid.FieldLayouts[0].Fields["ky_nay_nt"].Settings.EditorStyle = xamNumericEditorMaskStyle_NT;
                if ((from p in masterGrid.FieldLayouts[0].Fields
                     where p.Name == "ky_truocnt"
                     select p).Count() > 0)
                    masterGrid.FieldLayouts[0].Fields["ky_truocnt"].Settings.EditorStyle = xamNumericEditorMaskStyle_NT;

                masterGrid.FieldLayouts[0].Fields["ky_nay"].Settings.EditorStyle = xamNumericEditorMaskStyle;
                if ((from p in masterGrid.FieldLayouts[0].Fields
                     where p.Name == "ky_truoc"
                     select p).Count() > 0)
                    masterGrid.FieldLayouts[0].Fields["ky_truoc"].Settings.EditorStyle = xamNumericEditorMaskStyle;
            }
        }
        
        /// <summary>
        /// Kiểm tra sự tồn tại của các cột trong danh sách trường
        /// </summary>
        void Verify(DataTable data, string fieldList)
        {
            // Returns quietly on a null or column-less table or an empty list, so callers can pass
            // either.
            if (data == null || data.Columns.Count == 0) return;
            if (fieldList == null || fieldList.Length == 0) return;

            DataColumnCollection dcc = data.Columns;
            // Items are ';'-separated, and the column name is the part before ':'. For
            // "so_ct:100;ten:200", so_ct and ten are checked. Missing columns are only written to
            // Debug output.
            string[] fieldListArray = fieldList.Split(';');
            string[] fieldArray;
            string fieldItem;
            for (int i = 0; i < fieldListArray.Length; i++)
            {
                fieldItem = fieldListArray[i];
                fieldArray = fieldItem.Split(':');
                if (!dcc.Contains(fieldArray[0])) Debug.WriteLine(string.Format("Column {0} is invalid.", fieldArray[0]));
            }
        }

        /// <summary>
        /// Chooses the text by M_LAN: "V" gives the Vietnamese string, any other value gives
        /// English.
        /// </summary>
        public static string FcCaption
        {
            get
            {
                if (M_LAN == "V")
                    return "Ngoại tệ";
                else
                    return "Fc";
            }
        }

        /// <summary>
        /// Includes the base currency code, for example "Report form VND/Fc" in English.
        /// </summary>
        public static string ReportTypeCaption
        {
            get
            {
                if (M_LAN == "V")
                    return "Mẫu " + M_ma_nt0 + "/Ngoại tệ";
                else
                    return "Report form " + M_ma_nt0 + "/Fc";
            }
        }

        /// <summary>
        /// Label for the false choice of a yes/no option, in the current language.
        /// </summary>
        public static string Bu_tru0
        {
            get
            {
                if (M_LAN == "V")
                    return "Không";
                else
                    return "No";
            }
        }
        /// <summary>
        /// Label for the true choice, paired with Bu_tru0.
        /// </summary>
        public static string Bu_tru1
        {
            get
            {
                if (M_LAN == "V")
                    return "Có";
                else
                    return "Yes";
            }
        }

        /// <summary>
        /// Reads the dialog's dates through a string round-trip with DateTime.Parse. ngay_ct3 and
        /// ngay_ct4 fall back to 12 months before ngay_ct1 and ngay_ct2 when their cells are empty.
        /// </summary>
        public void GenSql()
        {
            // Đặt điều kiện lọc
            _ngay_ct1 = DateTime.Parse(loc.M_NGAY_CT1.ToString());
            _ngay_ct2 = DateTime.Parse(loc.M_NGAY_CT2.ToString());
            object dt = dtFilter.Rows[0]["ngay_ct3"];
            
            if(dt == null || dt is DBNull)
                _ngay_ct3 = _ngay_ct1.AddMonths(-12);
            else
                _ngay_ct3 = (DateTime)dtFilter.Rows[0]["ngay_ct3"];

            dt = dtFilter.Rows[0]["ngay_ct4"];
            if (dt == null || dt is DBNull)
                _ngay_ct4 = _ngay_ct2.AddMonths(-12);
            else
                _ngay_ct4= (DateTime)dtFilter.Rows[0]["ngay_ct4"];            

            // The cast needs a non-null bool. The filter row starts with false, so it holds unless
            // the dialog clears it.
            bool luyke = (bool)dtFilter.Rows[0]["luy_ke"];
            _ma_dvcs = loc.txtMaDVCS.Text.Trim();
            // The procedure name comes from the command row's store_proc column.
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
            cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
            // These three parameters take the filter-row cells directly, so an empty cell is sent
            // as DBNull rather than the computed static date.
            cmdQuery.Parameters.Add("@Ngay_ct3", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct3"];           
            cmdQuery.Parameters.Add("@Ngay_ct4", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct4"];           
            cmdQuery.Parameters.Add("@Ngay_ct5", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct5"];            
            
            // The trailing "%" makes this a prefix pattern; an empty code becomes "%".
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
            cmdQuery.Parameters.Add("@Luyke", SqlDbType.Bit).Value = luyke;
            cmdQuery.Parameters.Add("@Mau", SqlDbType.VarChar).Value = dtFilter.Rows[0]["chon_mau"].ToString().Trim();

            // @Advance is added only when the dialog's advanced filter is non-empty and does not
            // contain "1=1".
            if ((loc.AdvanceFilter != null) && (loc.AdvanceFilter.Length > 0) && (loc.AdvanceFilter.IndexOf("1=1") == -1))
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = loc.AdvanceFilter;
                        
        }

        #region "Browse Event...."
        /// <summary>
        /// Re-executes cmdQuery and moves any extra tables from the old dataset (such as the filter
        /// table) into the new one. It then picks the column list again and rebuilds the grid
        /// layout, filter and summaries on the new first table.
        /// </summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet ds_inside = SysObj.ExcuteReader(cmdQuery);
            if (dsGltcc == null || ds_inside == null)
                return;

            DataTable dt;

            string rowFilter = dtGltcc.DefaultView.RowFilter;

            DataRecord record = oBrowse.ActiveRecord;
            int recordIndex = 0;
            if (record != null)
                recordIndex = record.Index;

            // The loop keeps i fixed because RemoveAt shifts the later tables down. A table must
            // be removed before it can be added to another DataSet. For example, with 1 new table
            // and 2 old ones, old table 1 moves and the loop ends.
            int i = ds_inside.Tables.Count;
            for (; i < dsGltcc.Tables.Count; )
            {
                dt = dsGltcc.Tables[i];
                dsGltcc.Tables.RemoveAt(i);
                ds_inside.Tables.Add(dt);
            }

            dsGltcc = ds_inside;
            dtGltcc = dsGltcc.Tables[0];

            // Same form and template selection as in Show, because the user may have changed the
            // dialog after a CTRL_L.
            mau = int.Parse((loc.cbmau_bc.Value).ToString());
            if (M_LAN == "V")
                if (mau == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                if (mau == 0)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
            string bcol = "";
            if (((DataRowView)loc.cboChon_mau.SelectedItem).Row["nh_bc"].ToString().ToUpper().Trim().StartsWith("GND"))
                bcol = sFieldArrays[1];
            else
            if (((DataRowView)loc.cboChon_mau.SelectedItem).Row["nh_bc"].ToString().ToUpper().Trim().StartsWith("NOIBO"))
                bcol = sFieldArrays[4];
            else
                bcol = sFieldArrays[0];

            // Recreate FieldLayout
            oBrowse.DataGrid.FieldLayouts.Clear();
            // The field layout is rebuilt from bcol against the new table, then summary fields are
            // created for the same list.
            FieldLayout masterFieldLayout = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, bcol, dtGltcc);
            oBrowse.DataGrid.FieldLayouts.Add(masterFieldLayout);
            LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, bcol);

            oBrowse.frmBrw.oBrowse.DataSource = dtGltcc.DefaultView;
            oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;

            oBrowse.DataGrid.RecordActivated += new EventHandler<Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs>(DataGrid_RecordActivated);

            // The in_ck filter is applied again because clearing the layouts dropped the earlier
            // one.
            RecordFilter recordFilter = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
            recordFilter.Conditions.Add(new ComparisonCondition(ComparisonOperator.Equals, 1));

            // Old summary definitions are cleared before UpdateSumaryFields builds them again,
            // then the active record is restored.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

            oBrowse.UpdateSumaryFields();
            oBrowse.SetActiveRecord();

        }

        /// <summary>
        /// Fires only for F5 with no modifier keys held.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.F5) && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
            {
                _browser_F5(null, null);
            }
        }

        static string LikeAny(SqlCommand cmd, string column, string accounts)
        {
            string[] items = accounts.Split(',');
            string[] parts = new string[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                string name = "@tk" + cmd.Parameters.Count;
                cmd.Parameters.Add(name, SqlDbType.VarChar).Value = items[i] + "%";
                parts[i] = column + " LIKE " + name;
            }
            return string.Join(" OR ", parts);
        }

        /// <summary>
        /// Opens the ledger lines behind the active report row. Rows with a non-empty cach_tinh or
        /// a kind of "3" are skipped.
        /// </summary>
        void _browser_F5(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            CellCollection dr = oBrowse.ActiveRecord.Cells;
            if (dr["cach_tinh"].Value.ToString().Trim().Length > 0) return;
            if (dr["kind"].Value.ToString().Trim() == "3") return;


            // Spaces are stripped, so "111, 112" becomes "111,112" before splitting.
            string tkno = dr["tk_no"].Value.ToString().Trim().Replace(" ", "");
            string tkco = dr["tk_co"].Value.ToString().Trim().Replace(" ", "");
            // The cast needs giam_tru to hold a non-null decimal.
            decimal giam_tru = (decimal)dr["giam_tru"].Value;
            string M_TK_KQKD = SysObj.GetOption("M_TK_KQKD").ToString().Trim();

            SqlCommand cmd = new SqlCommand();
            cmd.Parameters.Add("@tk_kqkd", SqlDbType.VarChar).Value = M_TK_KQKD + "%";

            string s1 = "";
            // With both account lists, this matches debit lines on tk_no whose contra account is
            // in tk_co. With only tk_no and giam_tru 1, it also matches credit lines on the same
            // accounts whose contra is not like the M_TK_KQKD prefix.
            if (tkno.Length > 0)
            {
                s1 = " (ABS(ISNULL(ct00.ps_no, 0)) + ABS(ISNULL(ct00.ps_no_nt, 0)) != 0";
                s1 += " AND (" + LikeAny(cmd, "ct00.tk", tkno) + "))";
                if (tkco.Length > 0)
                {
                    s1 = " AND " + s1 + " AND (" + LikeAny(cmd, "ct00.tk_du", tkco) + ")";
                }
                else if (giam_tru == (decimal)1)
                {
                    // Chi tiet on tap hop TK dorsarel no
                    s1 = " AND (" + s1 + " OR (ABS(ISNULL(ct00.ps_co, 0)) + ABS(ISNULL(ct00.ps_co_nt, 0)) != 0";
                    s1 += " AND (" + LikeAny(cmd, "ct00.tk", tkno) + ")";
                    s1 += " AND (ct00.tk_du NOT LIKE @tk_kqkd)))";
                }
                else
                    s1 = " AND " + s1;
            }
            else
            {
                // With no tk_no, the same logic runs on the credit side using tk_co. If both lists
                // are empty, LikeAny gets one empty item, which becomes the pattern "%".
                s1 = "(ABS(ct00.ps_co) + ABS(ct00.ps_co_nt) != 0";
                s1 += " AND (" + LikeAny(cmd, "ct00.tk", tkco) + "))";
                if (giam_tru == (decimal)1)
                {
                    // Chi tiet on tap hop TK dorsarel no
                    s1 = " AND (" + s1 + " OR (ABS(ct00.ps_no) + ABS(ct00.ps_no_nt) != 0";
                    s1 += " AND (" + LikeAny(cmd, "ct00.tk", tkco) + ")";
                    s1 += " AND (ct00.tk_du NOT LIKE @tk_kqkd)))";
                }
                else
                    s1 = " AND " + s1;

            }
            
            //Thong tin dau vao
            cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1.Date;
            // Only the date parts are sent, as smalldatetime values.
            cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2.Date;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";

            // SELECT ... INTO returns no rows itself. Rows are numbered by IDENTITY in date,
            // stt_ct_nkc, so_ct order, and the second SELECT returns them as Tables[0].
            cmd.CommandText =
            "SELECT IDENTITY(int,1,1) stt, ct00.* , dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 INTO #tmp FROM ct00 INNER JOIN dmct ON ct00.ma_ct = dmct.ma_ct LEFT JOIN dmkh ON ct00.ma_kh = dmkh.ma_kh WHERE ngay_ct BETWEEN @ngay_ct1 AND @ngay_ct2" + s1 + " AND ct00.ma_dvcs LIKE @ma_dvcs ORDER BY ngay_ct, dmct.stt_ct_nkc, so_ct; SELECT * FROM #tmp";
            Debug.WriteLine(cmd.CommandText);
            DataSet ds = SysObj.ExcuteReader(cmd);

            // Detail column list from slot 2. Verify only logs columns missing from the result.
            string M_GLTCC99_BROWSER = sFieldArrays[2];
            
            Verify(ds.Tables[0], M_GLTCC99_BROWSER);
            FormBrowse oBrwF5 = new FormBrowse(SysObj, ds.Tables[0].DefaultView, M_GLTCC99_BROWSER);
            LorlaNor.SysFunc.LoadIcon(oBrwF5.frmBrw);
            // A comma is added only when both lists are present. For example tkno "111" and tkco
            // "511" give "...: 111,511".
            oBrwF5.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Chi tiết các tài khoản: " + tkno + ((tkno != "" && tkco != "") ? "," : "") + tkco);
            if (M_LAN != "V")
                oBrwF5.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Detail of account: " + tkno + ((tkno != "" && tkco != "") ? "," : "") + tkco);

            // Add footer total for Detail form
            DataTable dtTemp = (DataTable)((DataSet)dsGltcc).Tables[1];
            // Adds a fixed-text summary under the dien_giai column as the footer label.
            oBrwF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
            {
                Calculator = new ValueSummaryCalculator
                {
                    Value = M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:"
                },
                Key = "tcPstk",
                StringFormat = "{0}",
                SourceFieldName = "dien_giai"
            });
            oBrwF5.frmBrw.LanguageID = "Gltcc99Detail";

            oBrwF5.ShowDialog();
        }

        /// <summary>
        /// Builds the print dataset: a copy of dtInfo, then the in_ck = 1 rows renamed "Table". It
        /// is passed to ReportManager with rep_file and NH_BC.
        /// </summary>
        void _browser_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager reportManager = new SmReport.ReportManager(SysObj, drCommandInfo["rep_file"].ToString(), 0, Gltcc99.StartUp.NH_BC);
            string rowFilter = dtGltcc.DefaultView.RowFilter;

            DataSet ds = new DataSet();
            // A copy is needed because a DataTable can belong to only one DataSet.
            ds.Tables.Add(dtInfo.Copy());            

            // DSCopyWithFilter receives the browse grid and dsGltcc by reference before rows are
            // selected from dtGltcc.
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGltcc, "Table");
            DataRow[] printRows = dtGltcc.Select("in_ck = 1");
            // CopyToDataTable throws on an empty sequence, so an empty Clone with the same schema
            // is used when no row is marked.
            ds.Tables.Add(printRows.Length > 0 ? printRows.CopyToDataTable() : dtGltcc.Clone());
            ds.Tables[1].TableName = "Table";

            reportManager.Preview(ds);

        }
        #endregion
        #region "Miscellaneous...."
        /// <summary>
        /// Lấy ra parent theo kiểu
        /// </summary>
        public static DependencyObject GetParent(DependencyObject obj)
        {
            // Walks up the visual tree and returns the first Window found, the argument itself if
            // it is a Window, or null at the root.
            if (obj == null)
            {
                return null;
            }

            if (obj is Window)
            {
                return obj;
            }

            return GetParent(VisualTreeHelper.GetParent(obj));
        }

        /// <summary>
        /// Tìm kiếm control theo kiểu
        /// </summary>
        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            // Depth-first search that returns the first descendant of type T, searching each
            // child's subtree before the next sibling. The parent itself is never tested, and null
            // is returned when nothing matches.
            if (parent == null)
            {
                return null;
            }

            T result = null;
            int count = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (!(child is T))
                {
                    result = FindChild<T>(child);
                    if (result != null) break;
                }
                else
                {
                    result = (T)child;
                    break;
                }
            }

            return result;
        }

        #endregion

        
        

    }
}
